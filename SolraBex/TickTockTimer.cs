/*
 * Turns a System.Threading.Timer into an observable that pushes DateTimeOffset.Now to subscribers
 * every three seconds, on the timer's thread-pool thread.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Threading;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    public class TickTockTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly Subject<DateTimeOffset> _tick;

        public TickTockTimer()
        {
            // The first callback arrives three seconds after construction, by which time the next
            // line has assigned _tick.
            _timer = new Timer(TimerCallback, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
            _tick = new Subject<DateTimeOffset>();
        }

        private void TimerCallback([CanBeNull] object state)
        {
            _tick.OnNext(DateTimeOffset.Now);
        }

        public virtual IObservable<DateTimeOffset> Tick => _tick;

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
