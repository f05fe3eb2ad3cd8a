/*
 * Handles the choose-sync-folder intent during onboarding by recording that folder selection was
 * opened and then handing off to the sync onboarding page view model so the user can pick a
 * folder.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents.Onboarding;
using Amazon.CloudDrive.UI.OnboardingWindow;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers.Onboarding
{
    public class ChooseSyncFolderIntentHandler : IntentEventHandler<ChooseSyncFolderIntent>
    {
        private readonly SyncOnboardingPageViewModel _viewModel;

        public ChooseSyncFolderIntentHandler(
            [AllowNull]SyncOnboardingPageViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }
        
        protected override void Execute([AllowNull]ChooseSyncFolderIntent value)
        {
            // Both metrics are recorded before the view model call, so the request is counted even
            // if choosing the folder throws.
            App.AddHealthMetric(HealthMetrics.Onboarding.FolderSelectionOpened);
            App.AddBusinessMetric(BusinessMetrics.SyncFolderSelection, eventTag: "ChooseFolder");
            
            _viewModel.ChooseSyncFolder();
        }
    }
}
