/*
 * Opens a Cloud Drive link through the web navigator and records a view-content business metric
 * tagged with the link's destination.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class LaunchCloudDriveLinkIntentHandler : IntentEventHandler<LaunchCloudDriveLinkIntent>
    {
        private readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;

        public LaunchCloudDriveLinkIntentHandler([AllowNull]ICloudDriveWebNavigator cloudDriveWebNavigator)
        {
            _cloudDriveWebNavigator =
                cloudDriveWebNavigator ?? throw new ArgumentNullException(nameof(cloudDriveWebNavigator));
        }

        protected override void Execute([AllowNull] LaunchCloudDriveLinkIntent value)
        {
            // A null intent, or one without a link, is ignored, so neither navigation nor the
            // metric happens.
            if (value?.Link == null)
            {
                return;
            }

            _cloudDriveWebNavigator.NavigateTo(value.Link);
            // The metric is added only after NavigateTo returns, so a navigation that throws is
            // not counted.
            App.AddBusinessMetric(BusinessMetrics.ViewContent, 1L, value.Link.Destination.ToString());
        }
    }
}
