using System;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Generic implementation of the <see cref="ITransferEventHandler"/> interface and <see cref="IDisposable"/>.
    /// </summary>
    public abstract class TransferEventHandler : ITransferEventHandler
    {
        private IDisposable _unsubscriber;

        /// <inheritdoc cref="IEventHandler{ITransferEvent}.OnError"/>
        public virtual void OnError(Exception e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            // noop
        }

        /// <inheritdoc cref="IEventHandler{ITransferEvent}.Subscribe"/>
        public virtual void Subscribe(IObservable<ITransferEvent> provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            // Subscribing again overwrites the earlier token, and that earlier subscription is
            // then never disposed.
            if (provider != null) _unsubscriber = provider.Subscribe(this);
        }

        /// <inheritdoc cref="IEventHandler{ITransferEvent}.Unsubscribe"/>
        public virtual void Unsubscribe()
        {
            // The token is kept after disposal, so repeated calls dispose the same subscription
            // again.
            _unsubscriber?.Dispose();
        }

        /// <inheritdoc cref="IEventHandler{ITransferEvent}.OnCompleted"/>
        public virtual void OnCompleted()
        {
            Unsubscribe();
        }

        /// <inheritdoc cref="IEventHandler{ITransferEvent}.OnNext(ITransferEvent)"/>
        public abstract void OnNext(ITransferEvent value);

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            Unsubscribe();
        }
    }

    /// <summary>
    /// Generic implementation of the <see cref="ITransferEventHandler"/> interface and <see cref="IDisposable"/>.
    /// </summary>
    /// <typeparam name="T">Type of the transfer event.</typeparam>
    public abstract class TransferEventHandler<T> : TransferEventHandler where T : ITransferEvent
    {
        /// <inheritdoc cref="IEventHandler{ITransferEvent}.OnNext(ITransferEvent)"/>
        public override void OnNext(ITransferEvent value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Events of any other type are dropped without error, so one provider can feed
            // handlers for several event types.
            if (value is T t) OnNext(t);
        }

        /// <inheritdoc cref="IEventHandler{ITransferEvent}.OnNext(ITransferEvent)"/>
        public abstract void OnNext(T value);
    }
}
