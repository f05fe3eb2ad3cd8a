/*
 * Sets and reads whether the application is a startup item; both return bool.
 */
namespace Amazon.CloudDrive
{
    public interface IAppStartup
    {
        bool SetApplicationStartupStatus(bool shouldSetApplicationAsStartupItem);
        bool GetApplicationStartupStatus();
    }
}
