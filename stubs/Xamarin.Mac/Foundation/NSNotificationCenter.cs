// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): notifications,
// delivered synchronously on the posting thread.
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
    public class NSNotification : NSObject
    {
        NSNotification(string name, NSObject obj, NSDictionary userInfo)
        {
            Name = name;
            Object = obj;
            UserInfo = userInfo;
        }

        public string Name { get; }
        public NSObject Object { get; }
        public NSDictionary UserInfo { get; }

        public static NSNotification FromName(string name, NSObject obj = null) => new NSNotification(name, obj, null);
        public static NSNotification FromName(string name, NSObject obj, NSDictionary userInfo) => new NSNotification(name, obj, userInfo);
    }

    public class NSNotificationEventArgs : EventArgs
    {
        public NSNotificationEventArgs(NSNotification notification) { Notification = notification; }
        public NSNotification Notification { get; }
    }

    public class NSNotificationCenter : NSObject
    {
        sealed class Registration
        {
            public NSObject Observer;
            public string Name;
            public NSObject Object;
            public Action<NSNotification> Block;
            public Selector Selector;
        }

        sealed class ObserverToken : NSObject
        {
            NSNotificationCenter center;

            public ObserverToken(NSNotificationCenter center) { this.center = center; }

            protected override void Dispose(bool disposing)
            {
                if (disposing && center != null)
                {
                    center.RemoveObserver(this);
                    center = null;
                }

                base.Dispose(disposing);
            }
        }

        readonly List<Registration> registrations = new List<Registration>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        // Block observers: the returned token is the observer to remove; disposing it removes it too, as in
        // Xamarin.Mac.
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject)
        {
            var token = new ObserverToken(this);
            Add(new Registration { Observer = token, Name = aName, Object = fromObject, Block = notify ?? throw new ArgumentNullException(nameof(notify)) });
            return token;
        }

        public NSObject AddObserver(NSString aName, Action<NSNotification> notify) => AddObserver(aName, notify, null);

        public void AddObserver(NSObject observer, Selector aSelector, NSString aName, NSObject anObject) =>
            Add(new Registration { Observer = observer, Name = aName, Object = anObject, Selector = aSelector });

        void Add(Registration r)
        {
            lock (registrations)
            {
                registrations.Add(r);
            }
        }

        public void RemoveObserver(NSObject observer) => RemoveObserver(observer, (string)null, null);

        public void RemoveObserver(NSObject observer, NSString aName, NSObject anObject) => RemoveObserver(observer, (string)aName, anObject);

        public void RemoveObserver(NSObject observer, string aName, NSObject anObject)
        {
            lock (registrations)
            {
                registrations.RemoveAll(r => ReferenceEquals(r.Observer, observer)
                    && (aName == null || r.Name == aName)
                    && (anObject == null || ReferenceEquals(r.Object, anObject)));
            }
        }

        public void PostNotificationName(string aName, NSObject anObject) => PostNotification(NSNotification.FromName(aName, anObject));
        public void PostNotificationName(string aName, NSObject anObject, NSDictionary aUserInfo) => PostNotification(NSNotification.FromName(aName, anObject, aUserInfo));

        public virtual void PostNotification(NSNotification notification)
        {
            Registration[] matching;
            lock (registrations)
            {
                matching = registrations.Where(r => (r.Name == null || r.Name == notification.Name)
                    && (r.Object == null || ReferenceEquals(r.Object, notification.Object))).ToArray();
            }

            foreach (Registration r in matching)
            {
                if (r.Block != null)
                {
                    r.Block(notification);
                }
                else
                {
                    SelectorDispatch.Invoke(r.Observer, r.Selector, notification);
                }
            }
        }
    }

    public class NSDistributedNotificationCenter : NSNotificationCenter
    {
        /// <summary>
        /// Posts reach only observers in this process, unlike macOS, where the distributed center
        /// broadcasts notifications to other processes.
        /// </summary>
        static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter();

        public static NSDistributedNotificationCenter GetDefaultCenter() => defaultCenter;
    }
}
