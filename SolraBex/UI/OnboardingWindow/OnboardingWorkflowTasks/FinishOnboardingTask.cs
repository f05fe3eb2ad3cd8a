/*
 * Runs as the last step of the onboarding workflow. It records the Done click, marks the view
 * model completed, saves its settings, closes the onboarding window, flags the shared startup
 * context and publishes a completion event. If sync is not being enabled, it also shows a welcome
 * balloon and sets the startup status. It then creates one desktop shortcut for each app mode flag
 * set on the view model. ShouldRun throws on a null context and otherwise returns true, so the
 * task runs whenever the workflow reaches it.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workflow;
using JetBrains.Annotations;
using Serilog;
namespace Amazon.CloudDrive.UI.OnboardingWindow.OnboardingWorkflowTasks
{
    public class FinishOnboardingTask : WorkflowTask
    {
        private readonly IOnboardingWindowService _onboardingWindowService;
        private readonly OnboardingViewModel _onboardingViewModel;
        private readonly IEventService _eventService;
        private readonly IFileSystem _fileSystem;
        private readonly IAppIconService _appIconService;
        private readonly IAppStartup _appStartup;

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public FinishOnboardingTask([NotNull] [ItemNotNull] IOnboardingWindowService onboardingWindowService, [NotNull] [ItemNotNull] OnboardingViewModel onboardingViewModel, [NotNull] [ItemNotNull] IEventService eventService, [NotNull] [ItemNotNull] IFileSystem fileSystem, [NotNull] [ItemNotNull] IAppIconService appIconService, [NotNull] [ItemNotNull] IAppStartup appStartup)
        {
            if (onboardingWindowService == null)
                throw new ArgumentNullException(nameof(onboardingWindowService));
            if (onboardingViewModel == null)
                throw new ArgumentNullException(nameof(onboardingViewModel));
            if (eventService == null)
                throw new ArgumentNullException(nameof(eventService));
            if (fileSystem == null)
                throw new ArgumentNullException(nameof(fileSystem));
            if (appIconService == null)
                throw new ArgumentNullException(nameof(appIconService));
            if (appStartup == null)
                throw new ArgumentNullException(nameof(appStartup));
            _onboardingWindowService = onboardingWindowService;
            _onboardingViewModel = onboardingViewModel;
            _eventService = eventService;
            _fileSystem = fileSystem;
            _appIconService = appIconService;
            _appStartup = appStartup;
        }

        protected override Task<bool> InternalRun(StartupContext args)
        {
            App.AddBusinessMetric(BusinessMetrics.OnboardingScreenClick, eventTag: OnboardingMetricsEventTag.Done.ToString());
            // The completed state is set before SaveSettings and before the window closes, so the
            // view model is already marked completed when it saves.
            _onboardingViewModel.OnboardingState = OnboardingState.Completed;
            _onboardingViewModel.SaveSettings();
            _onboardingWindowService.Close();
            // The flag lives on the shared StartupContext, so anything else handed the same
            // context can see that the window was shown.
            args.CustomerWasShownOnboardingWindow = true;
            _eventService.Publish(new OnboardingCompletedEvent());

            if (!args.EnablingSync)
            {   
                // This is in the edge case of a customer being installed for the first time,
                // going through the onboarding flow and not choosing to sync their device.
                // After which, onboarding finished and the terms window would regularly pop up,
                // which is unexpected.
                _appIconService.ShowBalloonTip(Strings.clouddrive_desktop_stub_installer_welcome_view_welcome, Strings.clouddrive_desktop_mac_notification_statuswindowclosedfirsttime_message, 7000);
                // Startup status is set to true only on this non-sync path; when sync is being
                // enabled this task leaves it alone.
                _appStartup.SetApplicationStartupStatus(true);
            }

            // AppMode is a flags value, so both checks can pass. For example, a mode with both
            // Backup and Sync set creates two shortcuts. The result of TryCreateShortcut is
            // ignored, so a failed shortcut does not stop the task.
            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Backup))
            {
                _fileSystem.TryCreateShortcut("Amazon Backup", "New shortcut for backup tab view", "--source-desktop --show-status-window");
            }

            if (_onboardingViewModel.AppMode.HasFlag(AppMode.Sync))
            {
                _fileSystem.TryCreateShortcut("Amazon Drive", "New shortcut for opening sync", "--source-desktop --show-sync-folder");
            }
            // Nothing in this method returns false, so the workflow always sees success.
            return Task.FromResult(true);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override bool ShouldRun(StartupContext args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            return true;
        }
    }
}
