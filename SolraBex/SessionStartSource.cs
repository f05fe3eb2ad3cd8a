/*
 * Enumerates what started a session: launch paths, new install, upgrade restart, startup and
 * resume.
 */
namespace Amazon.CloudDrive
{
    public enum SessionStartSource
    {
        AppOpened,
        NewInstall,
        UpgradeRestart,
        Startup,
        ResumeFromSleep,
        AppOpenedFromStartMenu,
        AppOpenedFromDesktop,
        AppOpenedFromAutoplay
    }
}
