// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): timers and threads
// on the stand-in's main loop (see AppKit/NSApplication.cs).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using AppKit;
using ObjCRuntime;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        readonly Action<NSTimer> callback;

        NSTimer(double seconds, bool repeats, Action<NSTimer> callback)
        {
            TimeInterval = Math.Max(seconds, 0.0001);
            Repeats = repeats;
            this.callback = callback ?? throw new ArgumentNullException(nameof(callback));
            FireTime = DateTime.UtcNow.AddSeconds(Math.Max(seconds, 0));
            IsValid = true;
        }

        internal DateTime FireTime { get; private set; }
        internal bool Repeats { get; }
        public double TimeInterval { get; }
        public bool IsValid { get; private set; }

        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(new NSTimer(seconds, false, action));
        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => CreateScheduledTimer(when.TotalSeconds, action);
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(new NSTimer(seconds, true, action));
        public static NSTimer CreateTimer(TimeSpan when, Action<NSTimer> action) => new NSTimer(when.TotalSeconds, false, action);

        public static NSTimer CreateScheduledTimer(double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
        {
            // The userInfo argument is dropped, whereas Foundation keeps it on the timer for the
            // selector's method to read.
            var timer = new NSTimer(seconds, repeats, t => SelectorDispatch.Invoke(target, selector, t));
            return Schedule(timer);
        }

        static NSTimer Schedule(NSTimer timer)
        {
            MainLoop.AddTimer(timer);
            return timer;
        }

        public void Invalidate()
        {
            IsValid = false;
            MainLoop.RemoveTimer(this);
        }

        internal void Reschedule(DateTime now)
        {
            FireTime = FireTime.AddSeconds(TimeInterval);
            if (FireTime <= now)
            {
                FireTime = now.AddSeconds(TimeInterval);
            }
        }

        internal void FireOnMainLoop()
        {
            if (IsValid)
            {
                if (!Repeats)
                {
                    IsValid = false;
                }

                callback(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Invalidate();
            }

            base.Dispose(disposing);
        }
    }

    public enum NSRunLoopMode
    {
        Default
    }

    // The main thread's run loop is the stand-in's main loop; it is the only run loop that runs.
    public class NSRunLoop : NSObject
    {
        public static NSRunLoop Main { get; } = new NSRunLoop();

        /// <summary>
        /// The mode is ignored, and the timer always joins the single main loop; Foundation fires a
        /// timer only while the run loop runs in the mode it was added for.
        /// </summary>
        public void AddTimer(NSTimer timer, NSRunLoopMode mode) => MainLoop.AddTimer(timer);
    }

    public class NSThread : NSObject
    {
        static readonly ConditionalWeakTable<Thread, NSThread> wrappers = new ConditionalWeakTable<Thread, NSThread>();
        readonly Thread thread;

        NSThread(Thread thread) { this.thread = thread; }

        static NSThread For(Thread t) => t == null ? null : wrappers.GetValue(t, x => new NSThread(x));

        public static NSThread Current => For(Thread.CurrentThread);
        public static NSThread MainThread => For(MainLoop.MainThread);
        public static bool IsMain => MainLoop.IsMainThread;
        public bool IsMainThread => thread == MainLoop.MainThread;
    }
}
