/*
 * Separates publishers from subscribers. Publish pushes into one subject, and a pipeline built in
 * the constructor moves each event onto the given scheduler and then passes it to the subject that
 * subscribers read. Subscribers therefore receive events through that scheduler.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using System;
    using System.Reactive.Subjects;
    using System.Reactive.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using JetBrains.Annotations;
    using Serilog;

    /// <summary>
    /// Publishers push into _producers and subscribers read from _consumers. Events only reach
    /// subscribers if the two subjects are connected.
    /// </summary>
    public class EventServiceBase<TEvent> : IEventServiceBase<TEvent>
    {
        protected ILogger Logger { get; }

        private readonly Subject<TEvent> _consumers;
        private readonly Subject<TEvent> _producers;
        private readonly CompositeDisposable _disposable;

        public EventServiceBase([NotNull] IScheduler scheduler, [NotNull] ILogger logger)
        {
            Logger = logger;
            _consumers = new Subject<TEvent>();
            _producers = new Subject<TEvent>();
            // The forwarding subscription sits in the composite with both subjects, so Dispose
            // tears all three down together. LogSlowEvent is passed to DoWithTimerWarning as its
            // callback.
            _disposable = new CompositeDisposable(_consumers, _producers,
                _producers.ObserveOn(scheduler).DoWithTimerWarning(_consumers.OnNext, 1000, LogSlowEvent).Subscribe());
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public void Publish([NotNull] TEvent e)
        {
            // Logged at Verbose level, so this is usually filtered out.
            Logger.Verbose("published {event}", e);
            _producers.OnNext(e);
        }

        IDisposable IObservable<TEvent>.Subscribe(IObserver<TEvent> observer)
        {
            // A Subject keeps no history, so an observer that subscribes late misses any event
            // forwarded before it joined.
            return _consumers.Subscribe(observer);
        }

        private void LogSlowEvent(TEvent e, long ms)
        {
            Logger.Error("{eventType} took {ms} ms to execute", e.GetType().Name, ms);
        }
    }
}
