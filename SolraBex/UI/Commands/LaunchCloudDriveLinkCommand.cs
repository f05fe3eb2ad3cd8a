/*
 * Opens a CloudDriveLink destination through the web navigator and records a ViewContent metric
 * naming that destination.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.UI.Commands
{
    public class LaunchCloudDriveLinkCommand : CommandBase
    {
        private readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;

        public LaunchCloudDriveLinkCommand(ICloudDriveWebNavigator cloudDriveWebNavigator)
        {
            _cloudDriveWebNavigator = cloudDriveWebNavigator;
        }

        [System.Obsolete("If EventService is up and running, use LaunchCloudDriveLinkIntent")]
        public override void Execute(object parameter)
        {
            // Parameters that are not links, null included, are ignored and no metric is recorded.
            if (parameter == null || !(parameter is CloudDriveLink))
            {
                return;
            }

            var cloudDriveLink = parameter as CloudDriveLink;

            _cloudDriveWebNavigator.NavigateTo(cloudDriveLink);

            // Recorded only after NavigateTo returns, so a navigation that throws adds no metric.
            App.AddBusinessMetric(BusinessMetrics.ViewContent, 1, cloudDriveLink.Destination.ToString());
        }
    }
}
