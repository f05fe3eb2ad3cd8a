/*
 * Maps an app status to one notification message (an icon plus a localized string) by testing
 * conditions in a fixed priority order and returning the first that matches. Connectivity problems
 * outrank cold boot, which outranks every signed-in state. A healthy, signed-out app gets the idle
 * icon with empty text.
 */
using System;

using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;

using JetBrains.Annotations;

using ReactiveUI;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// AppStatus extension methods.
    /// </summary>
    public static class AppStatusExtensions
    {
        /// <summary>
        /// Gets the notification message for the given app status.
        /// </summary>
        /// <param name="appStatus">app state.</param>
        /// <param name="customerSettings">if non-null, customer settings.</param>
        /// <returns>app status notification message.</returns>
        [NotNull, Pure]
        public static StatusNotificationMessage GetNotificationMessage([NotNull] this IAppStatus appStatus, [CanBeNull] ICustomerSettings customerSettings = default)
        {
            if ( appStatus == null )
            {
                throw new ArgumentNullException( nameof( appStatus ), @"[NullGuard] appStatus is null." );
            }

            // Network is checked before service, so when both are down the no-network text is
            // shown; both cases use the same icon.
            if ( !appStatus.IsNetworkAvailable )
            {
                return new StatusNotificationMessage( NotificationIcon.NoNetwork, Strings.clouddrive_desktop_syncwindow_nonetwork );
            }

            if ( !appStatus.IsServiceAvailable )
            {
                return new StatusNotificationMessage( NotificationIcon.NoNetwork, Strings.clouddrive_desktop_syncwindow_serviceunavailable );
            }

            if ( appStatus.IsColdBooting )
            {
                return new StatusNotificationMessage( NotificationIcon.Processing, Strings.clouddrive_desktop_contextmenu_message_getchanges );
            }

            // Signed-in priority is unread notifications, then paused, transferring, errors and
            // finally synced; for example, a paused app with errors still reports paused.
            if ( appStatus.IsCustomerSignedIn )
            {
                // Badging needs settings to be passed and enabled; with null settings this check
                // is skipped and evaluation falls through to the pause check.
                if ( customerSettings != null && customerSettings.EnableNotificationBadging && appStatus.HasUnreadNotifications )
                {
                    return new StatusNotificationMessage( NotificationIcon.UnreadNotifications, Strings.clouddrive_desktop_contextmenu_message_unreadnotifications );
                }

                if ( appStatus.WorkersStateMachine.GlobalState == AggregatedWorkerState.Paused )
                {
                    return new StatusNotificationMessage( NotificationIcon.Paused, Strings.clouddrive_desktop_syncwindow_syncpaused );
                }

                if ( appStatus.IsTransferring )
                {
                    return new StatusNotificationMessage( NotificationIcon.Processing, Strings.clouddrive_desktop_statuswindow_statusprocessing );
                }

                // Errors surface only once nothing is transferring, so an active transfer hides a
                // nonzero error count.
                if ( appStatus.TotalErroredCount > 0 )
                {
                    return new StatusNotificationMessage( NotificationIcon.Errored, Strings.clouddrive_desktop_statuswindow_errors );
                }

                return new StatusNotificationMessage( NotificationIcon.Synced, Strings.clouddrive_desktop_contextmenu_message_transfercomplete );
            }

            // Reached only when the network and service are available, there is no cold boot and
            // no customer is signed in.
            return new StatusNotificationMessage( NotificationIcon.Idle, string.Empty );
        }
    }
}
