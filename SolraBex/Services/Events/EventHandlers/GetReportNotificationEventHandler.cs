/*
 * Responds to a report-request push notification by having the Xray reporter generate a report
 * away from the calling thread.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Services.PushNotifications.Events;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class GetReportNotificationEventHandler : CloudDriveEventHandler<GetReportNotificationEvent>
    {
        [NotNull]
        private readonly IXrayReporter _reporter;

        public GetReportNotificationEventHandler([NotNull] IXrayReporter xrayReporter)
        {
            if (xrayReporter == null) throw new ArgumentNullException(nameof(xrayReporter));
            _reporter = xrayReporter;
        }

        public override void OnNext(GetReportNotificationEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // GenerateReport runs on the thread pool so OnNext returns at once; ObserveFaults is
            // attached to the task instead of awaiting it.
            Task.Run(() => _reporter.GenerateReport()).ObserveFaults();
        }
    }
}
