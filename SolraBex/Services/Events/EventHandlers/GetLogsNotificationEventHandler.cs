/*
 * Handles a get-logs push notification event by asking the injected log uploader to send logs for
 * processing. The event is only checked for null; none of its content is read.
 */
using System;

using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.Services.PushNotifications.Events;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class GetLogsNotificationEventHandler : CloudDriveEventHandler<GetLogsNotificationEvent>
    {
        /// <summary>
        /// Required at construction, so OnNext can call it without a further check.
        /// </summary>
        private readonly IAmazonLogs _logsUploader;

        public GetLogsNotificationEventHandler(IAmazonLogs logsUploader)
        {
            if (logsUploader == null)
            {
                throw new ArgumentNullException(nameof(logsUploader));
            }

            _logsUploader = logsUploader;
        }

        public override void OnNext(GetLogsNotificationEvent value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _logsUploader.SendLogsForProcessing();
        }
    }
}
