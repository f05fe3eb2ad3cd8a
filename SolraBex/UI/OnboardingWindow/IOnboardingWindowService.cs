/*
 * Onboarding window service whose ShowAsync returns a bool result.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public interface IOnboardingWindowService : IWindowService
    {
        Task<bool> ShowAsync();
    }
}
