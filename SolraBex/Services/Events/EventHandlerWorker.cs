/*
 * Keeps three event streams (cloud drive, transfer and performance) and five handler collections,
 * all fixed at construction. Start walks the collections in order and gives each handler the
 * stream that matches its kind through the Subscribe overloads. It leaves out any conditional
 * handler that reports itself satisfied. Stop walks the same collections and calls Unsubscribe on
 * each handler. Both methods return completed tasks holding true, because all their work happens
 * synchronously inside the calls.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using Amazon.CloudDrive.Diagnostics;
    using static Amazon.CloudDrive.HealthMetrics;
    using Amazon.CloudDrive.Infrastructure;
    using Amazon.CloudDrive.Services.Events.Models;
    using Amazon.CloudDrive.Workers;

    /// <summary>
    /// Connects every handler to its event stream on Start and disconnects them all on Stop.
    /// </summary>
    public class EventHandlerWorker : IWorker
    {
        /// <summary>
        /// Plain and conditional cloud-drive handlers both read this stream, through two separate
        /// Subscribe overloads.
        /// </summary>
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IReadOnlyCollection<ICloudDriveEventHandler> _handlers;
        /// <summary>
        /// Plain and conditional transfer handlers both read this stream.
        /// </summary>
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly IReadOnlyCollection<ITransferEventHandler> _transferHandlers;
        /// <summary>
        /// Performance handlers have no conditional counterpart, so only one collection reads this
        /// stream.
        /// </summary>
        private readonly IObservable<IPerformanceEvent> _performanceEvents;
        private readonly IReadOnlyCollection<IPerformanceEventHandler> _performanceHandlers;
        /// <summary>
        /// Start checks handlers in these two collections with IsSatisfied, unlike the plain
        /// collections, whose handlers are always subscribed.
        /// </summary>
        private readonly IReadOnlyCollection<IConditionalTransferEventHandler> _conditionalTransferEventHandlers;
        private readonly IReadOnlyCollection<IConditionalCloudDriveEventHandler> _conditionalCloudDriveEventHandlers;

        public EventHandlerWorker(IObservable<ICloudDriveEvent> events, IReadOnlyCollection<ICloudDriveEventHandler> handlers,
            IObservable<ITransferEvent> transferEvents, IReadOnlyCollection<ITransferEventHandler> transferHandlers,
            IObservable<IPerformanceEvent> performanceEvents, IReadOnlyCollection<IPerformanceEventHandler> performanceHandlers,
            IReadOnlyCollection<IConditionalTransferEventHandler> conditionalTransferEventHandlers,
            IReadOnlyCollection<IConditionalCloudDriveEventHandler> conditionalCloudDriveEventHandlers)
        {
            // All streams and handler collections are required. Empty collections are allowed and
            // simply subscribe nothing.
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }

            if (handlers == null)
            {
                throw new ArgumentNullException(nameof(handlers));
            }

            if (transferEvents == null)
            {
                throw new ArgumentNullException(nameof(transferEvents));
            }

            if (transferHandlers == null)
            {
                throw new ArgumentNullException(nameof(transferHandlers));
            }

            if (performanceEvents == null)
            {
                throw new ArgumentNullException(nameof(performanceEvents));
            }

            if (performanceHandlers == null)
            {
                throw new ArgumentNullException(nameof(performanceHandlers));
            }

            if (conditionalTransferEventHandlers == null)
            {
                throw new ArgumentNullException(nameof(conditionalTransferEventHandlers));
            }

            if (conditionalCloudDriveEventHandlers == null)
            {
                throw new ArgumentNullException(nameof(conditionalCloudDriveEventHandlers));
            }

            _events = events;
            _handlers = handlers;
            _transferEvents = transferEvents;
            _transferHandlers = transferHandlers;
            _performanceEvents = performanceEvents;
            _performanceHandlers = performanceHandlers;
            _conditionalTransferEventHandlers = conditionalTransferEventHandlers;
            _conditionalCloudDriveEventHandlers = conditionalCloudDriveEventHandlers;
        }

        /// <summary>
        /// These fixed values tie crash and restart reports from this worker to the event service
        /// metrics.
        /// </summary>
        public WorkerCrash WorkerCrashMetric => WorkerCrash.EventService;
        public WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => WorkerRestartedTooManyTimes.EventService;
        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // Plain handlers go first, then transfer and performance handlers, then conditional
            // ones. The stream a handler gets follows from the collection it came from, not from
            // its runtime type.
            foreach (var h in _handlers)
            {
                Subscribe(h);
            }

            foreach (var th in _transferHandlers)
            {
                Subscribe(th);
            }

            foreach (var ph in _performanceHandlers)
            {
                Subscribe(ph);
            }

            // Conditional handlers that were already satisfied in an earlier run are skipped, so
            // they never receive events again.
            foreach (var ct in _conditionalTransferEventHandlers)
            {
                // This worker reads IsSatisfied only here, once per Start, and does not check it
                // again afterwards.
                if (!ct.IsSatisfied())
                {
                    Subscribe(ct);
                }
            }

            foreach (var cc in _conditionalCloudDriveEventHandlers)
            {
                if (!cc.IsSatisfied())
                {
                    Subscribe(cc);
                }
            }

            // No asynchronous work is done, so the task is already complete when returned. The
            // result is true even when every collection was empty.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Stop unsubscribes every handler, including any conditional handler that Start skipped.
        /// Calling Unsubscribe when no subscription exists does nothing.
        /// </summary>
        public Task<bool> Stop()
        {
            // Stop follows the same collection order as Start.
            foreach (var h in _handlers)
            {
                h.Unsubscribe();
            }

            foreach (var th in _transferHandlers)
            {
                th.Unsubscribe();
            }

            foreach (var ph in _performanceHandlers)
            {
                ph.Unsubscribe();
            }

            foreach (var ct in _conditionalTransferEventHandlers)
            {
                ct.Unsubscribe();
            }

            foreach (var cc in _conditionalCloudDriveEventHandlers)
            {
                cc.Unsubscribe();
            }

            // As in Start, the result is always true.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Each overload pairs a handler kind with its stream. Overload resolution picks the
        /// overload from the static type.
        /// </summary>
        public void Subscribe(ICloudDriveEventHandler handler)
        {
            // The foreach variables in Start take the static type of their collection. A handler
            // from _handlers therefore gets this overload even if its runtime type also implements
            // another handler interface.
            handler.Subscribe(_events);
        }

        public void Subscribe(IConditionalCloudDriveEventHandler handler)
        {
            // Conditional cloud-drive handlers share _events with the plain ones, and the typed
            // subclass drops events of other types.
            handler.Subscribe(_events);
        }

        public void Subscribe(ITransferEventHandler handler)
        {
            // Plain transfer handlers and conditional transfer handlers both read _transferEvents.
            handler.Subscribe(_transferEvents);
        }

        public void Subscribe(IConditionalTransferEventHandler handler)
        {
            handler.Subscribe(_transferEvents);
        }

        public void Subscribe(IPerformanceEventHandler handler)
        {
            handler.Subscribe(_performanceEvents);
        }
    }
}
