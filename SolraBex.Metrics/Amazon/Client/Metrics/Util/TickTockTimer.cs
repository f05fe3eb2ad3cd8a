/*
 * Raises the current time on an observable every three seconds, starting three seconds after
 * construction, from the timer's callback.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;

namespace Amazon.Client.Metrics.Util {
    internal class TickTockTimer : IDisposable {
        readonly Timer _timer;
        readonly Subject<DateTimeOffset> _tick;

        public TickTockTimer() {
            _timer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
            _tick = new Subject<DateTimeOffset>();
        }

        void TimerCallback(object? state) {
            _tick.OnNext(DateTimeOffset.Now);
        }

        public virtual IObservable<DateTimeOffset> Tick => _tick;

        public void Dispose() {
            // Disposing the timer stops new ticks from being raised.
            _timer?.Dispose();
        }
    }
}
