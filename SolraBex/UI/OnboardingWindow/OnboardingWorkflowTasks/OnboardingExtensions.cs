/*
 * Quits the application through the IAppShutdown service resolved from Splat's global locator.
 */
using Splat;
namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public static class OnboardingExtensions
    {
        public static void Exit()
        {
            var appShutdownService = Locator.Current.GetService<IAppShutdown>();
            appShutdownService.Quit();
        }
    }
}
