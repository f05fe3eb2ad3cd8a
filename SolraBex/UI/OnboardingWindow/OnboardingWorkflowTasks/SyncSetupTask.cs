/*
 * Shows the sync setup page of the onboarding view model and times how long the customer stays on
 * it. The page's sync toggle is switched on when a valid sync folder already exists or when the
 * startup context is enabling sync. If the page reports failure, the task records an abandonment
 * metric and the dwell time, asks the app to quit and returns false. Otherwise it records only the
 * dwell time and returns true. ShouldRun limits the task to contexts that are enabling sync.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workflow;
using JetBrains.Annotations;
namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class SyncSetupTask : WorkflowTask
    {
        private readonly IOnboardingInfo _onboardingInfo;
        private readonly OnboardingViewModel _onboardingViewModel;
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public SyncSetupTask([NotNull] [ItemNotNull] IOnboardingInfo onboardingInfo, [NotNull] [ItemNotNull] OnboardingViewModel onboardingViewModel)
        {
            if (onboardingInfo == null)
                throw new ArgumentNullException(nameof(onboardingInfo));
            if (onboardingViewModel == null)
                throw new ArgumentNullException(nameof(onboardingViewModel));
            _onboardingInfo = onboardingInfo;
            _onboardingViewModel = onboardingViewModel;
        }

        protected override async Task<bool> InternalRun(StartupContext args)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // Example: with no valid sync folder but EnablingSync true, the toggle is on. With
            // both false it is off, although ShouldRun means this task normally runs only when
            // EnablingSync is true.
            _onboardingViewModel.SyncPage.IsSyncEnabled = _onboardingInfo.IsSyncConfigured || args.EnablingSync;
            var success = await _onboardingViewModel.Show(OnboardingState.SetupSync).ConfigureAwait(false);
            if (!success)
            {
                timer.Stop();
                App.AddBusinessMetric(BusinessMetrics.OnboardingAbandoned, pageName: "sync");
                App.AddBusinessMetric(BusinessMetrics.OnboardingSyncDwellTime, timer.ElapsedMilliseconds, pageName: "sync");
                // Quitting is requested before returning false, so the caller receives false after
                // shutdown has already been asked for.
                OnboardingExtensions.Exit();
                return false;
            }
            timer.Stop();
            App.AddBusinessMetric(BusinessMetrics.OnboardingSyncDwellTime, timer.ElapsedMilliseconds, pageName: "sync");
            return true;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override bool ShouldRun(StartupContext args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            return args.EnablingSync;
        }
    }
}
