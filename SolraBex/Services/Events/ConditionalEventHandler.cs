/*
 * Base for handlers that react to events until a stored condition is met. Subscribe keeps the
 * subscription built by GetSubscription. Each event goes through OnNext, which unsubscribes and
 * skips once CustomerSettings records this handler's Key, and otherwise calls OnNextCore.
 * Subclasses call Satisfy to record the key with the current time and stop listening; completion
 * of the source also unsubscribes.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using System;
    using System.Reactive.Linq;
    using JetBrains.Annotations;

    public abstract class ConditionalEventHandler<TEvent> : IConditionalEventHandler
    {
        protected readonly ICustomerSettings CustomerSettings;

        private IDisposable _subscription;

        protected abstract ConditionalEventHandlerKey Key { get; }

        public ConditionalEventHandler([NotNull] ICustomerSettings customerSettings)
        {
            CustomerSettings = customerSettings;
        }

        protected virtual IDisposable GetSubscription(IObservable<TEvent> provider) =>
                    provider
                        .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                        .Subscribe(OnNext, OnError, Unsubscribe);

        protected abstract void OnNextCore(TEvent value);

        protected void Satisfy()
        {
            // The map is read, changed and assigned back so that the CustomerSettings setter
            // receives the updated entries.
            var map = CustomerSettings.SatisfiedConditonalEventHandlers;
            map[Key] = DateTimeOffset.Now;
            CustomerSettings.SatisfiedConditonalEventHandlers = map;
            Unsubscribe();
        }

        public void Subscribe(IObservable<TEvent> provider)
        {
            _subscription = GetSubscription(provider);
        }

        public virtual void OnError(Exception e)
        {
        }

        public void OnNext(TEvent value)
        {
            // The check reads settings on every event, so a key recorded by any other path also
            // stops this handler.
            if (IsSatisfied())
            {
                Unsubscribe();
                return;
            }
            OnNextCore(value);
        }

        public virtual bool IsSatisfied()
        {
            return CustomerSettings.SatisfiedConditonalEventHandlers.ContainsKey(Key);
        }

        public virtual void Unsubscribe()
        {
            _subscription?.Dispose();
        }

        public virtual void Dispose()
        {
            Unsubscribe();
        }

    }
}
