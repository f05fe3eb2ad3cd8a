// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): the application object,
// its delegate and the main run loop that runs main-thread work and timers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public partial class NSApplication : NSResponder
    {
        static readonly object initLock = new object();
        static NSApplication shared;

        internal NSApplication() { }

        public static NSApplication SharedApplication
        {
            get
            {
                lock (initLock)
                {
                    return shared ??= new NSApplication();
                }
            }
        }

        public NSApplicationDelegate Delegate { get; set; }

        // Creates the shared application and routes the app's macOS library imports to the native stand-in.
        public static void Init()
        {
            _ = SharedApplication;
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                NativeStandIn.Install(entry);
            }
        }

        // Runs the main loop on the calling thread until Terminate is accepted, then calls WillTerminate.
        public static void Main(string[] args)
        {
            NSApplication app = SharedApplication;
            // Another process asking the app to quit (osascript, logout) sends the 'quit' Apple event;
            // here SIGTERM or SIGINT (Ctrl-C) is that request.
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, QuitEvent);
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, QuitEvent);
            MainLoop.Enter();
            ScreenUser.Start();
            try
            {
                // Only DidFinishLaunching reaches the delegate here; AppKit sends
                // applicationWillFinishLaunching to the delegate before it.
                app.Delegate?.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));
                MainLoop.Run();
                app.Delegate?.WillTerminate(NSNotification.FromName("NSApplicationWillTerminateNotification", app));
            }
            finally
            {
                MainLoop.Leave();
            }
        }

        static void QuitEvent(PosixSignalContext context)
        {
            context.Cancel = true;
            ThreadPool.QueueUserWorkItem(_ => NSAppleEventManager.SharedAppleEventManager.DeliverEvent(
                NSAppleEventDescriptor.AppleEventWithEventClass(AEEventClass.Core, AEEventID.QuitApplication, null, 0, 0)));
        }

        // Asks the delegate; on Now the main loop stops (without a running loop WillTerminate is called here).
        public void Terminate(NSObject sender)
        {
            if (MainLoop.IsRunning && !MainLoop.IsMainThread)
            {
                MainLoop.Invoke(() => Terminate(sender));
                return;
            }

            NSApplicationTerminateReply reply = Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now;
            // A Later or Cancel reply returns here at once. In AppKit, Later instead runs a modal
            // loop until ReplyToApplicationShouldTerminate is called.
            if (reply != NSApplicationTerminateReply.Now)
            {
                return;
            }

            if (MainLoop.IsRunning)
            {
                // Unlike AppKit, where a Now reply ends the process with exit after WillTerminate
                // so Terminate never returns, this stub only asks the loop to stop. Terminate then
                // returns, and Main calls WillTerminate and returns normally.
                MainLoop.RequestStop();
            }
            else
            {
                Delegate?.WillTerminate(NSNotification.FromName("NSApplicationWillTerminateNotification", this));
            }
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
    }

    // The main thread: the thread running NSApplication.Main, or (when no Main runs, e.g. in tests) a
    // background thread started on demand, so posted work and timers always run.
    internal static class MainLoop
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<NSTimer> timers = new List<NSTimer>();
        static Thread main;
        static bool running;
        static bool stopRequested;
        static bool handover;

        public static bool IsRunning => running;
        public static bool IsMainThread => main == Thread.CurrentThread;

        public static Thread MainThread
        {
            get
            {
                lock (gate)
                {
                    EnsurePump();
                    return main;
                }
            }
        }

        public static void Post(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (gate)
            {
                queue.Enqueue(action);
                EnsurePump();
                Monitor.PulseAll(gate);
            }
        }

        // Runs inline on the main thread; otherwise queues and waits, rethrowing the action's exception.
        public static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                ExceptionDispatchInfo error = null;
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                error?.Throw();
            }
        }

        public static void AddTimer(NSTimer timer)
        {
            lock (gate)
            {
                timers.Add(timer);
                EnsurePump();
                Monitor.PulseAll(gate);
            }
        }

        public static void RemoveTimer(NSTimer timer)
        {
            lock (gate)
            {
                timers.Remove(timer);
                Monitor.PulseAll(gate);
            }
        }

        public static void RequestStop()
        {
            lock (gate)
            {
                stopRequested = true;
                Monitor.PulseAll(gate);
            }
        }

        // NSApplication.Main takes over as the main thread once the fallback thread is idle.
        public static void Enter()
        {
            Thread fallback;
            lock (gate)
            {
                if (running)
                {
                    throw new InvalidOperationException("The main loop is already running.");
                }

                fallback = main;
                handover = true;
                Monitor.PulseAll(gate);
            }

            if (fallback != null && fallback != Thread.CurrentThread)
            {
                fallback.Join();
            }

            lock (gate)
            {
                handover = false;
                stopRequested = false;
                running = true;
                main = Thread.CurrentThread;
            }
        }

        public static void Run() => Pump(() => stopRequested);

        // A modal session on the main thread (alert, panel, menu tracking): posted work runs until ended() or
        // a stop is requested; timers wait, as AppKit fires them in the default run-loop mode only.
        public static void RunModal(Func<bool> ended)
        {
            while (true)
            {
                Action work;
                lock (gate)
                {
                    while (queue.Count == 0 && !ended() && !stopRequested)
                    {
                        Monitor.Wait(gate, 100);
                    }

                    if (ended() || stopRequested)
                    {
                        return;
                    }

                    work = queue.Dequeue();
                }

                work();
            }
        }

        public static void Leave()
        {
            lock (gate)
            {
                running = false;
                main = null;
                if (queue.Count > 0 || timers.Count > 0)
                {
                    EnsurePump();
                }
            }
        }

        static void EnsurePump()
        {
            if (main == null && !handover)
            {
                main = new Thread(() => Pump(() => handover)) { IsBackground = true, Name = "Main thread (stand-in)" };
                main.Start();
            }
        }

        static void Pump(Func<bool> stop)
        {
            while (true)
            {
                Action work = null;
                NSTimer due = null;
                lock (gate)
                {
                    while (work == null && due == null)
                    {
                        if (stop())
                        {
                            if (main == Thread.CurrentThread && !running)
                            {
                                main = null;
                            }

                            return;
                        }

                        if (queue.Count > 0)
                        {
                            work = queue.Dequeue();
                            break;
                        }

                        NSTimer next = null;
                        foreach (NSTimer t in timers)
                        {
                            if (next == null || t.FireTime < next.FireTime)
                            {
                                next = t;
                            }
                        }

                        DateTime now = DateTime.UtcNow;
                        if (next != null && next.FireTime <= now)
                        {
                            due = next;
                            if (due.Repeats)
                            {
                                due.Reschedule(now);
                            }
                            else
                            {
                                timers.Remove(due);
                            }

                            break;
                        }

                        Monitor.Wait(gate, next == null ? Timeout.Infinite : (int)Math.Min(int.MaxValue, Math.Ceiling((next.FireTime - now).TotalMilliseconds)));
                    }
                }

                if (work != null)
                {
                    work();
                }
                else
                {
                    due.FireOnMainLoop();
                }
            }
        }
    }
}
