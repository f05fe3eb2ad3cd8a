// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): the workspace and
// running applications. There is no desktop here: what would be opened is recorded (Opened), told to the
// user at the screen and reported as done; a folder's custom icon is kept in its "Icon\r" file; the power
// notifications (sleep, wake, power off) reach their observers when a run posts them with NSWorkspace.Post.
// Volumes: once the app observes mounts, the mount points of this machine right under /Volumes, /media,
// /media/$USER, /run/media/$USER and /mnt are looked at every 2 seconds, and each new or gone one is posted as
// mounted or unmounted, as macOS posts a volume's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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

            ScreenUser.Tell((what.StartsWith("select:") ? "revealed: " : "opened: ") + what.Substring(what.IndexOf(':') + 1));
            return true;
        }

        public virtual bool OpenUrl(NSUrl url) => url != null && Record("open:" + url.AbsoluteString);
        public virtual bool OpenFile(string fullPath) => fullPath != null && Record("file:" + fullPath);
        public virtual bool SelectFile(string fullPath, string rootFullPath) => Record("select:" + fullPath);

        public virtual NSImage IconForFile(string fullPath) => new NSImage { Name = fullPath };
        public virtual NSImage IconForFileType(string fileType) => new NSImage { Name = fileType };

        // A folder's custom icon (the app sets the sync folder's) is kept, as macOS keeps it, in the file "Icon\r" inside
        // the folder, here holding the image's name; no image takes the custom icon away.
        public virtual bool SetIconforFile(NSImage image, string fullPath, NSWorkspaceIconCreationOptions options)
        {
            if (!Directory.Exists(fullPath))
            {
                return false;
            }

            string icon = Path.Combine(fullPath, "Icon\r");
            if (image == null)
            {
                File.Delete(icon);
            }
            else
            {
                File.WriteAllText(icon, image.Name ?? "");
            }

            return true;
        }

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

            static NSObject Observe<T>(NSString name, EventHandler<T> handler, Func<NSNotification, T> args)
            {
                if (name == DidMountNotification || name == DidUnmountNotification)
                {
                    Volumes.Watch();
                }

                return SharedWorkspace.NotificationCenter.AddObserver(name, n => handler(null, args(n)), null);
            }
        }
    }

    // The machine's mounted volumes, as the workspace sees them come and go.
    internal static class Volumes
    {
        static readonly object gate = new object();
        static HashSet<string> mounted;
        static Timer timer;

        public static void Watch()
        {
            lock (gate)
            {
                if (timer == null)
                {
                    mounted = new HashSet<string>(Mounted());
                    timer = new Timer(_ => Look(), null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
                }
            }
        }

        // Posts each volume mounted or unmounted since the last look.
        public static void Look()
        {
            lock (gate)
            {
                if (mounted == null)
                {
                    return;
                }

                var now = new HashSet<string>(Mounted());
                foreach (string v in now.Except(mounted))
                {
                    Post(NSWorkspace.DidMountNotification, v);
                }

                foreach (string v in mounted.Except(now))
                {
                    Post(NSWorkspace.DidUnmountNotification, v);
                }

                mounted = now;
            }
        }

        static void Post(NSString name, string volume)
        {
            ScreenUser.Tell($"{(name == NSWorkspace.DidMountNotification ? "volume mounted" : "volume unmounted")}: {volume}");
            // Queued, not waited for: the look holds its lock, and the main thread may be waiting for it.
            MainLoop.Post(() => NSWorkspace.Post(name, volume));
        }

        static IEnumerable<string> Mounted()
        {
            string user = Environment.UserName;
            string[] places = { "/Volumes", "/media", "/media/" + user, "/run/media/" + user, "/mnt" };
            try
            {
                return DriveInfo.GetDrives().Select(d => d.Name.TrimEnd('/')).Where(n => places.Contains(Path.GetDirectoryName(n))).ToList();
            }
            catch (IOException)
            {
                return Enumerable.Empty<string>();
            }
        }
    }

    public class NSRunningApplication : NSObject
    {
        // Other applications are not visible here.
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) => new NSRunningApplication[0];
        public virtual string BundleIdentifier { get; }
    }
}
