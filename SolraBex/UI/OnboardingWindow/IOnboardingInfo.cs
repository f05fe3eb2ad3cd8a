/*
 * Read-only onboarding facts: the latest version, whether onboarding is complete, and whether sync
 * is configured.
 */
namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public interface IOnboardingInfo
    {
        int LatestOnboardingVersion { get; }

        bool IsOnboardingComplete { get; }

        bool IsSyncConfigured { get; }
    }
}
