/*
 * Base observer for cloud drive events. Subscribe attaches it to a provider and keeps the
 * subscription, and Unsubscribe, OnCompleted and Dispose each dispose that subscription. OnError
 * only checks its argument.
 */
using System;
using JetBrains.Annotations;
using ReactiveUI;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	/// <summary>
	/// A specialized wrapper around <see cref="IEventHandler{TEvent}"/> for the TEvent of <see cref="ICloudDriveEvent"/>
	/// </summary>
	public abstract class CloudDriveEventHandler : ICloudDriveEventHandler, IEventHandler<ICloudDriveEvent>, IObserver<ICloudDriveEvent>
	{
		private IDisposable _unsubscriber;

		#region Member methods

        public abstract void OnNext(ICloudDriveEvent value);

		public virtual void OnError([NotNull] Exception e)
		{
			if (e == null)
			{
				throw new ArgumentNullException(nameof(e), "[NullGuard] e is null.");
			}
		}

		public virtual void Subscribe([NotNull] IObservable<ICloudDriveEvent> provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider), "[NullGuard] provider is null.");
			}
			if (provider != null)
			{
				// ObserveOn moves OnNext calls onto ReactiveUI's task pool scheduler, so
				// subclasses run off the publisher's thread.
				_unsubscriber = provider.ObserveOn(RxApp.TaskpoolScheduler).Subscribe(this);
			}
		}

		public virtual void Unsubscribe()
			=> _unsubscriber?.Dispose();

		public virtual void OnCompleted()
			=> Unsubscribe();

		public void Dispose()
			=> Unsubscribe();

		#endregion
	}
}
