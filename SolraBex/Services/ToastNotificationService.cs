/*
 * Delivers toasts through the macOS user notification center and runs each toast's action when the
 * user activates it. Publish gives every native notification a fresh GUID in its UserInfo and
 * records the toast under that GUID. The activation callback reads the GUID back, removes the
 * entry and invokes Action. The service makes itself the center's delegate, and every access to
 * the GUID map happens under a lock on that map.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.Events;
using Foundation;
using AppKit;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Services
{
    public class ToastNotificationService : NSUserNotificationCenterDelegate, IToastNotificationService
    {
        /// <summary>
        /// UserInfo key for the GUID that links a native notification back to its
        /// IToastNotification.
        /// </summary>
        readonly NSString _nativeNotificationDictionaryKey = new NSString("CloudDriveNotificationGuidKey");
        readonly NSUserNotificationCenter _notificationCenter;

        /// <summary>
        /// Keyed by GUID strings. Entries are added on publish and removed only when the user
        /// activates the notification.
        /// </summary>
        readonly Dictionary<NSString, IToastNotification> _notifications;

        public ToastNotificationService()
        {
            _notificationCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
            // As delegate, this instance receives the center's presentation and activation
            // callbacks.
            _notificationCenter.Delegate = this;
            _notifications = new Dictionary<NSString, IToastNotification>();
        }

        public void Publish(IToastNotification notification)
        {
            if (notification == null)
            {
                throw new System.ArgumentNullException(nameof(notification), $"[NullGuard] {nameof(notification)} is null.");
            }

            lock (_notifications)
            {
                var NSGuidString = Guid.NewGuid().ToString();
                var GuidString = new NSString(NSGuidString);

                // The toast is recorded before delivery, under the same lock the activation
                // callback takes, so the callback can always find it.
                _notifications.Add(GuidString, notification);
                _notificationCenter.DeliverNotification(CreateNativeNotification(notification, GuidString));
            }
        }

        public NSUserNotification CreateNativeNotification(IToastNotification notification, NSString guidString)
        {
            if (notification == null)
            {
                throw new System.ArgumentNullException(nameof(notification), $"[NullGuard] {nameof(notification)} is null.");
            }

            if (guidString == null)
            {
                throw new System.ArgumentNullException(nameof(guidString), $"[NullGuard] {nameof(guidString)} is null.");
            }

            var nativeNotification = new NSUserNotification();

            nativeNotification.Title = notification.Title;
            nativeNotification.InformativeText = notification.Message;
            nativeNotification.SoundName = NSUserNotification.NSUserNotificationDefaultSoundName;

            // With no action text, the notification has no action button. Otherwise the action
            // button shows that text and the other button shows a localized Close.
            if (notification.ActionButtonText == null)
            {
                nativeNotification.HasActionButton = false;
            }
            else
            {
                nativeNotification.HasActionButton = true;
                nativeNotification.ActionButtonTitle = notification.ActionButtonText;
                nativeNotification.OtherButtonTitle = Strings.clouddrive_desktop_close;
            }

            // The GUID travels inside the native notification so the callback can find the
            // matching toast.
            nativeNotification.UserInfo = new NSDictionary(_nativeNotificationDictionaryKey, guidString);

            nativeNotification.DeliveryDate = NSDate.Now;

            return nativeNotification;
        }

        public override bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
            if (center == null)
            {
                throw new System.ArgumentNullException(nameof(center), $"[NullGuard] {nameof(center)} is null.");
            }

            if (notification == null)
            {
                throw new System.ArgumentNullException(nameof(notification), $"[NullGuard] {nameof(notification)} is null.");
            }

            // Returning true shows notifications even while the app is frontmost.
            return true;
        }

        public override void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
            if (center == null)
            {
                throw new System.ArgumentNullException(nameof(center), $"[NullGuard] {nameof(center)} is null.");
            }

            if (notification == null)
            {
                throw new System.ArgumentNullException(nameof(notification), $"[NullGuard] {nameof(notification)} is null.");
            }

            lock (_notifications)
            {
                if (notification.ActivationType == NSUserNotificationActivationType.None)
                {
                    //NSUserNotificationCenter will trigger this callback even if the notification wasn't activated by the user
                    return;
                }

                // An unknown GUID, such as one already handled and removed, is ignored.
                var guidString = (NSString)notification.UserInfo.ObjectForKey(_nativeNotificationDictionaryKey);
                var found = _notifications.TryGetValue(guidString, out var toastNotification);
                if (found)
                {
                    // The entry is removed before Action runs, so a repeated activation of the
                    // same notification finds nothing and the action runs once.
                    _notifications.Remove(guidString);
                    toastNotification.Action();
                }
            }
        }
    }
}
