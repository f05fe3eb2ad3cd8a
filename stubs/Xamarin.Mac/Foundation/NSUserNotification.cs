// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): user notifications.
// Delivered notifications are kept in a list and told to the user at the screen; a run plays the user's
// click with Activate.
using System.Collections.Generic;

namespace Foundation
{
    public enum NSUserNotificationActivationType : long { None = 0, ContentsClicked = 1, ActionButtonClicked = 2, Replied = 3, AdditionalActionClicked = 4 }

    public class NSUserNotification : NSObject
    {
        public const string NSUserNotificationDefaultSoundName = "DefaultSoundName";

        public virtual string Title { get; set; }
        public virtual string InformativeText { get; set; }
        public virtual string SoundName { get; set; }
        public virtual bool HasActionButton { get; set; } = true;
        public virtual string ActionButtonTitle { get; set; }
        public virtual string OtherButtonTitle { get; set; }
        public virtual NSDictionary UserInfo { get; set; }
        public virtual NSDate DeliveryDate { get; set; }
        public virtual bool Presented { get; internal set; }
        public virtual NSUserNotificationActivationType ActivationType { get; internal set; }
    }

    public class NSUserNotificationCenterDelegate : NSObject
    {
        public virtual void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification) { }
        public virtual bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification) => false;
    }

    public class NSUserNotificationCenter : NSObject
    {
        readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public virtual NSUserNotificationCenterDelegate Delegate { get; set; }

        public virtual NSUserNotification[] DeliveredNotifications
        {
            get
            {
                lock (delivered)
                {
                    return delivered.ToArray();
                }
            }
        }

        // Delivery: the delegate decides whether it is presented while the app is frontmost.
        public virtual void DeliverNotification(NSUserNotification notification)
        {
            lock (delivered)
            {
                delivered.Add(notification);
            }

            notification.Presented = Delegate?.ShouldPresentNotification(this, notification) ?? false;
            AppKit.ScreenUser.Delivered(notification);
        }

        public virtual void RemoveAllDeliveredNotifications()
        {
            lock (delivered)
            {
                delivered.Clear();
            }
        }

        // Plays the user clicking a delivered notification (its body or action button); the delegate hears it on the main thread.
        public void Activate(NSUserNotification notification, NSUserNotificationActivationType how = NSUserNotificationActivationType.ActionButtonClicked)
        {
            notification.ActivationType = how;
            AppKit.MainLoop.Invoke(() => Delegate?.DidActivateNotification(this, notification));
        }
    }
}
