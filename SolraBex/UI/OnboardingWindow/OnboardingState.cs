/*
 * Onboarding steps with implicit values 0 to 3, starting at Education.
 */
namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public enum OnboardingState
    {
        Education,
        SetupSync,
        SetupComplete,
        Completed
    }
}
