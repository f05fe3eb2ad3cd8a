/*
 * Shows the onboarding window as a workflow step, but only when the startup context is enabling
 * sync. The view model is obtained through a late-bound delegate when the task runs and is given
 * the startup context before the window is shown. This order means the view model already holds
 * the context when the window appears.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workflow;
using JetBrains.Annotations;
using Serilog;
namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class ShowOnboardingTask : WorkflowTask
    {
        private readonly IOnboardingWindowService _onboardingWindowService;
        private readonly LateBound<OnboardingViewModel> _onboardingViewModel;
        public ShowOnboardingTask([NotNull] [ItemNotNull] IOnboardingWindowService onboardingWindowService, [NotNull] [ItemNotNull] LateBound<OnboardingViewModel> onboardingViewModel)
        {
            if (onboardingWindowService == null)
                throw new ArgumentNullException(nameof(onboardingWindowService));
            if (onboardingViewModel == null)
                throw new ArgumentNullException(nameof(onboardingViewModel));
            _onboardingWindowService = onboardingWindowService;
            _onboardingViewModel = onboardingViewModel;
        }

        protected override Task<bool> InternalRun(StartupContext args)
        {
            // Calling the late-bound delegate here rather than in the constructor defers getting
            // the view model until the task actually runs.
            var onboardingViewModel = _onboardingViewModel();
            onboardingViewModel.Context = args;
            _onboardingWindowService.Show();

            return Task.FromResult(true);
        }

        public override bool ShouldRun(StartupContext args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            return args.EnablingSync;
        }
    }
}
