/*
 * Provides an Rx IScheduler that runs work on the Apple main thread, shared through
 * MainThreadScheduler. Immediate work runs inline when the caller is already on the main thread.
 * Otherwise it is queued on the main dispatch queue, behind a disposable that can cancel it before
 * it starts. Delayed work uses a one-shot NSTimer on the main run loop. Absolute due times are
 * turned into an immediate or a delayed call by comparing them with Now.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Foundation;
using CoreFoundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services
{
    internal static class Scheduler
    {
        /// <summary>
        /// Created once when the type initializes, so every caller shares the same scheduler
        /// instance.
        /// </summary>
        private static readonly IScheduler _mainThreadScheduler = new NSRunLoopScheduler();

        internal static IScheduler MainThreadScheduler
        {
            get { return _mainThreadScheduler; }
        }

        private sealed class NSRunLoopScheduler : IScheduler
        {
            public IDisposable Schedule<TState>(
                [CanBeNull]
                TState state,
                Func<IScheduler, TState, IDisposable> action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action), "[NullGuard] action is null.");
                }

                var innerDisp = new SingleAssignmentDisposable ();

                // On the main thread the action runs synchronously before Schedule returns, and
                // its own disposable is handed back with no queue hop.
                if (NSThread.Current == NSThread.MainThread)
                {
                    return action (this, state) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Services.Scheduler/NSRunLoopScheduler::Schedule(TState,System.Func`3<System.Reactive.Concurrency.IScheduler,TState,System.IDisposable>)' is null.");
                }

                DispatchQueue.MainQueue.DispatchAsync (() =>
                {
                    // If the caller disposed the returned handle before the queued block ran, the
                    // action is skipped; otherwise its result is attached so a later disposal
                    // reaches it.
                    if(!innerDisp.IsDisposed)
                        innerDisp.Disposable = action (this, state);
                });

                return innerDisp ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Services.Scheduler/NSRunLoopScheduler::Schedule(TState,System.Func`3<System.Reactive.Concurrency.IScheduler,TState,System.IDisposable>)' is null.");
            }

            public IDisposable Schedule<TState>(
                [CanBeNull]
                TState state,
                TimeSpan dueTime,
                Func<IScheduler, TState, IDisposable> action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action), "[NullGuard] action is null.");
                }

                // Starts as Disposable.Empty so that disposing before the timer fires has nothing
                // to release except the timer itself.
                IDisposable innerDisp = Disposable.Empty;
                bool isCancelled = false;

                // The timer fires once, after dueTime, on the main run loop.
                var timer = NSTimer.CreateTimer (dueTime, _ => 
                {
                    if (!isCancelled)
                        innerDisp = action(this, state);
                });
                NSRunLoop.Main.AddTimer (timer, NSRunLoopMode.Default);

                // Disposal sets the flag first, so a tick already queued does nothing, then stops
                // the timer and releases whatever the action returned.
                return Disposable.Create (() =>
                {
                    isCancelled = true;
                    timer.Invalidate ();
                    innerDisp.Dispose();
                }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Services.Scheduler/NSRunLoopScheduler::Schedule(TState,System.TimeSpan,System.Func`3<System.Reactive.Concurrency.IScheduler,TState,System.IDisposable>)' is null.");
            }

            public IDisposable Schedule<TState>(
                [CanBeNull]
                TState state,
                DateTimeOffset dueTime,
                Func<IScheduler, TState, IDisposable> action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action), "[NullGuard] action is null.");
                }

                // A due time 5 seconds in the past runs as immediate work; one 3 seconds ahead
                // becomes a 3-second timer. Now is read again for the subtraction, so the delay
                // can be slightly shorter than the gap seen here.
                if (dueTime <= Now)
                    return this.Schedule(state, action) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Services.Scheduler/NSRunLoopScheduler::Schedule(TState,System.DateTimeOffset,System.Func`3<System.Reactive.Concurrency.IScheduler,TState,System.IDisposable>)' is null.");

                return this.Schedule(state, dueTime - Now, action) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IDisposable Amazon.CloudDrive.Services.Scheduler/NSRunLoopScheduler::Schedule(TState,System.DateTimeOffset,System.Func`3<System.Reactive.Concurrency.IScheduler,TState,System.IDisposable>)' is null.");
             }

            public DateTimeOffset Now
            {
                get
                {
                    // Comparisons with DateTimeOffset use the absolute instant, so the local
                    // offset does not change which branch is taken.
                    return DateTimeOffset.Now;
                }
            }
        }
    }
}
