/*
 * Copies the push notification connection status onto the changes service, so its PushEnabled flag
 * matches whether the push connection is currently up.
 */
using System;
using Amazon.CloudDrive.Services.PushNotifications.Events;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <inheritdoc cref="IEventHandler{T}" />
    /// <summary>
    /// Event handler invoked when the push notification connection status changes.
    /// </summary>
    public class PushNotificationStatusChangedEventHandler : CloudDriveEventHandler<PushNotificationStatusChangedEvent>
    {
        private readonly ICloudDriveChangesService _service;

        public PushNotificationStatusChangedEventHandler(ICloudDriveChangesService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            _service = service;
        }

        /// <inheritdoc />
        public override void OnNext(PushNotificationStatusChangedEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Each event overwrites the flag: Connected true sets PushEnabled true and false
            // clears it, whatever the previous value was.
            _service.PushEnabled = value.Connected;
        }
    }
}
