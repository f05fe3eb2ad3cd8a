/*
 * Narrows the general conditional handler to one concrete ICloudDriveEvent type. Events are
 * observed on the ReactiveUI task-pool scheduler and filtered by type before they reach the base
 * OnNext, which checks the satisfied state. The base then calls the untyped OnNextCore, which
 * casts again and forwards to the typed abstract overload that subclasses implement.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using Services.Events.Models;
    using Serilog;
    using System.Diagnostics.CodeAnalysis;
    using System;
    using System.Reactive.Linq;
    using JetBrains.Annotations;
    using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

    /// <summary>
    /// Extends <see cref="ConditionalEventHandler{TEvent}"/>to include <see cref="ICloudDriveEvent"/> handling
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class ConditionalCloudDriveEventHandler<TCloudDriveEvent>
        : ConditionalEventHandler<ICloudDriveEvent>, IConditionalCloudDriveEventHandler
        where TCloudDriveEvent : ICloudDriveEvent
    {
        public ConditionalCloudDriveEventHandler([NotNull] ICustomerSettings customerSettings)
            : base(customerSettings)
        {
        }

        protected override IDisposable GetSubscription(IObservable<ICloudDriveEvent> provider)
        {
            return provider
                        .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                        .Subscribe(OnNextTypeMatch, OnError, Unsubscribe);
        }

        /// <summary>
        /// Events of other types are dropped here, before the satisfied check, so a satisfied
        /// handler stays subscribed until a matching event arrives.
        /// </summary>
        private void OnNextTypeMatch(ICloudDriveEvent value)
        {
            if (value is TCloudDriveEvent cloudEvent)
            {
                OnNext(cloudEvent);
            }
        }

        protected override void OnNextCore(ICloudDriveEvent value)
        {
            if (value is TCloudDriveEvent cloudEvent)
            {
                OnNextCore(cloudEvent);
            }
        }

        protected abstract void OnNextCore(TCloudDriveEvent value);
    }
}
