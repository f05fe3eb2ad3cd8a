/*
 * Responds to a request to show the user's plan in one of two ways, chosen by the upsell
 * availability service. When that service says the upsell window should appear, home-tab health
 * and business metrics for the Stats page are recorded and the upsell window opens. Otherwise the
 * manage-storage link is opened through the link command, tagged with the same event tag and page.
 * Execute is synchronous, so the upsell path starts the dialog task without awaiting it.
 */
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using JetBrains.Annotations;
using System;

using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.UpsellWindow;
using Amazon.CloudDrive.Services.Upsell;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    [UsedImplicitly]
    public class ShowYourPlanIntentHandler : IntentEventHandler<ShowYourPlanIntent>
    {
        private readonly LaunchCloudDriveLinkCommand _launchCloudDriveLink;
        private readonly IUpsellWindowService _upsellWindowService;
        private readonly IUpsellAvailabilityService _upsellAvailabilityService;

        /// <summary>
        /// EventTag and PageName are shared by both paths, so the upsell metrics and the
        /// manage-storage link carry the same Plan tag and Stats page.
        /// </summary>
        private const string EventTag = "Plan";
        private const Pivots.HomeTabEvent PageName = Pivots.HomeTabEvent.Stats;

        public ShowYourPlanIntentHandler([AllowNull]LaunchCloudDriveLinkCommand launchCloudDriveLink,
            [AllowNull]IUpsellWindowService upsellWindowService,
            [AllowNull]IUpsellAvailabilityService upsellAvailabilityService)
        {
            if (launchCloudDriveLink == null)
            {
                throw new ArgumentNullException(nameof(launchCloudDriveLink));
            }

            if (upsellWindowService == null)
            {
                throw new ArgumentNullException(nameof(upsellWindowService));
            }

            if (upsellAvailabilityService == null)
            {
                throw new ArgumentNullException(nameof(upsellAvailabilityService));
            }

            _launchCloudDriveLink = launchCloudDriveLink;
            _upsellWindowService = upsellWindowService;
            _upsellAvailabilityService = upsellAvailabilityService;
        }
        protected override void Execute(ShowYourPlanIntent value)
        {
            if (_upsellAvailabilityService.ShouldDisplayUpsellWindow())
            {
                // The task is not awaited but handed to ObserveFaults, and the return skips the
                // link, so only one of the two paths runs per intent.
                ShowUpsellWindow().ObserveFaults();
                return;
            }

            OpenManageStorage();
        }

        private async Task ShowUpsellWindow()
        {
            App.AddHealthMetricWithPivot(HealthMetrics.HomeTab.Click, PageName);
            App.AddBusinessMetric(BusinessMetrics.HomeTabClick, 1, EventTag, PageName.ToString());

            await _upsellWindowService.ShowDialog(UpsellType.HomeTab).ConfigureAwait(false);
        }

        private void OpenManageStorage()
        {
            _launchCloudDriveLink.OpenHomeTabLink(CloudDriveLink.ManageStorage, EventTag, PageName);
        }
    }
}
