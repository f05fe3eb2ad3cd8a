/*
 * Turns macOS workspace sleep, power-off and wake notifications into Rx observables. The
 * constructor registers the three NSWorkspace observers on the main thread. Each handler pushes
 * the notification sender into its Subject, and power-off surfaces as SigningOut. Subjects are
 * hot, so a subscriber sees only events raised after it subscribes. If registration throws, the
 * error is logged as fatal and the observables stay live but never emit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using AppKit;
using Foundation;
using Amazon.CloudDrive;

namespace Amazon.CloudDrive.Windows.Infrastructure
{
    public class PowerChangeEventSource : IPowerChangeEventSource
    {
        private readonly Subject<object> _sleeping;
        private readonly Subject<object> _resuming;
        private readonly Subject<object> _signingOut;
        private NSObject _willSleepObserver;
        private NSObject _willPowerOffObserver;
        private NSObject _didWakeObserver;

        public PowerChangeEventSource()
        {
            _sleeping = new Subject<object>();
            _resuming = new Subject<object>();
            _signingOut = new Subject<object>();

            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    // InvokeOnMainThread runs the lambda synchronously, so the observer fields are
                    // set before the constructor returns, and the pool drains any autoreleased
                    // objects created here.
                    pool.InvokeOnMainThread(() =>
                    {
                        _willSleepObserver = NSWorkspace.Notifications.ObserveWillSleep(OnWillSleepEvent);
                        _willPowerOffObserver = NSWorkspace.Notifications.ObserveWillPowerOff(OnWillPowerOffEvent);
                        _didWakeObserver = NSWorkspace.Notifications.ObserveDidWake(OnDidWakeEvent);
                    });
                }
            }
            catch (Exception e)
            {
                App.Logger.Fatal(e, $"Failed to setup {nameof(PowerChangeEventSource)}");
            }
        }

        public IObservable<object> Sleeping => _sleeping;

        public IObservable<object> Resuming => _resuming;

        public IObservable<object> SigningOut => _signingOut;

        private void OnWillSleepEvent(object sender, NSNotificationEventArgs e)
        {
            _sleeping.OnNext(sender);
        }

        private void OnWillPowerOffEvent(object sender, NSNotificationEventArgs e)
        {
            _signingOut.OnNext(sender);
        }

        private void OnDidWakeEvent(object sender, NSNotificationEventArgs e)
        {
            _resuming.OnNext(sender);
        }

        /// <summary>
        /// Standard dispose pattern. The workspace observers are removed before the subjects are
        /// disposed; disposing the subjects completes nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released. The null-conditional calls skip any
            // observer that was never set because registration failed.
            if (disposing)
            {
                _willSleepObserver?.Dispose();
                _willPowerOffObserver?.Dispose();
                _didWakeObserver?.Dispose();
                _sleeping?.Dispose();
                _resuming?.Dispose();
                _signingOut?.Dispose();
            }
        }
    }
}
