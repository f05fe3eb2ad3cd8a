// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): the workspace and
// running applications. There is no desktop here: what would be opened is recorded (Opened) and reported
// as done; the workspace notifications (sleep, wake, power off, volume mounts) reach their observers when
// a run posts them with NSWorkspace.Post.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSWorkspaceMountEventArgs : NSNotificationEventArgs
    {
        public NSWorkspaceMountEventArgs(NSNotification notification) : base(notification) { }

        public NSUrl VolumeUrl => Notification.UserInfo?.ObjectForKey(VolumeUrlKey) as NSUrl;

        internal static readonly NSString VolumeUrlKey = new NSString("NSWorkspaceVolumeURLKey");
    }

    public class NSWorkspace : NSObject
    {
        public static readonly NSString WillSleepNotification = new NSString("NSWorkspaceWillSleepNotification");
        public static readonly NSString DidWakeNotification = new NSString("NSWorkspaceDidWakeNotification");
        public static readonly NSString WillPowerOffNotification = new NSString("NSWorkspaceWillPowerOffNotification");
        public static readonly NSString DidMountNotification = new NSString("NSWorkspaceDidMountNotification");
        public static readonly NSString DidUnmountNotification = new NSString("NSWorkspaceDidUnmountNotification");

        readonly List<string> opened = new List<string>();

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public virtual NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter();

        // What the app asked the desktop to open or reveal, in order ("open:", "file:", "select:" + target).
        public IReadOnlyList<string> Opened
        {
            get
            {
                lock (opened)
                {
                    return opened.ToArray();
                }
            }
        }

        bool Record(string what)
        {
            lock (opened)
            {
                opened.Add(what);
            }

            return true;
        }

        public virtual bool OpenUrl(NSUrl url) => url != null && Record("open:" + url.AbsoluteString);
        public virtual bool OpenFile(string fullPath) => fullPath != null && Record("file:" + fullPath);
        public virtual bool SelectFile(string fullPath, string rootFullPath) => Record("select:" + fullPath);

        public virtual NSImage IconForFile(string fullPath) => new NSImage { Name = fullPath };
        public virtual NSImage IconForFileType(string fileType) => new NSImage { Name = fileType };
        public virtual bool SetIconforFile(NSImage image, string fullPath, NSWorkspaceIconCreationOptions options) => false;

        // Posts a workspace notification as the system would, on the main thread (for a mount, with the volume's path).
        public static void Post(NSString name, string volumePath = null)
        {
            NSDictionary info = volumePath == null ? null : new NSDictionary(NSWorkspaceMountEventArgs.VolumeUrlKey, NSUrl.FromFilename(volumePath));
            MainLoop.Invoke(() => SharedWorkspace.NotificationCenter.PostNotificationName(name, SharedWorkspace, info));
        }

        public static class Notifications
        {
            public static NSObject ObserveWillSleep(EventHandler<NSNotificationEventArgs> handler) => Observe(WillSleepNotification, handler, n => new NSNotificationEventArgs(n));
            public static NSObject ObserveDidWake(EventHandler<NSNotificationEventArgs> handler) => Observe(DidWakeNotification, handler, n => new NSNotificationEventArgs(n));
            public static NSObject ObserveWillPowerOff(EventHandler<NSNotificationEventArgs> handler) => Observe(WillPowerOffNotification, handler, n => new NSNotificationEventArgs(n));
            public static NSObject ObserveDidMount(EventHandler<NSWorkspaceMountEventArgs> handler) => Observe(DidMountNotification, handler, n => new NSWorkspaceMountEventArgs(n));
            public static NSObject ObserveDidUnmount(EventHandler<NSWorkspaceMountEventArgs> handler) => Observe(DidUnmountNotification, handler, n => new NSWorkspaceMountEventArgs(n));

            static NSObject Observe<T>(NSString name, EventHandler<T> handler, Func<NSNotification, T> args) =>
                SharedWorkspace.NotificationCenter.AddObserver(name, n => handler(null, args(n)), null);
        }
    }

    public class NSRunningApplication : NSObject
    {
        // Other applications are not visible here.
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) => new NSRunningApplication[0];
        public virtual string BundleIdentifier { get; }
    }
}
