using Amazon.CloudDrive.Services.Events.Models;
using JetBrains.Annotations;
using Serilog;
using System;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	/// <summary>
	/// A specialized wrapper around <see cref="IEventHandler{TEvent}"/> for the TEvent of <see cref="IPerformanceEvent"/>
	/// </summary>
	public abstract class PerformanceEventHandler : IPerformanceEventHandler, IObserver<IPerformanceEvent>
	{
		private IDisposable _unsubscriber;

		public abstract void OnNext(IPerformanceEvent value);

		public virtual void OnError([NotNull] Exception e)
		{
			if (e == null)
			{
				throw new ArgumentNullException(nameof(e), "[NullGuard] e is null.");
			}
		}

		public virtual void Subscribe([NotNull] IObservable<IPerformanceEvent> provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider), "[NullGuard] provider is null.");
			}
			if (provider != null)
			{
				_unsubscriber = provider.Subscribe(this);
			}
		}

		public virtual void Unsubscribe()
			=> _unsubscriber?.Dispose();

		public virtual void OnCompleted()
			=> Unsubscribe();

		public void Dispose()
			=> Unsubscribe();
	}

	/// <summary>
	/// A specialized wrapper around <see cref="PerformanceEventHandler"/> that automatically
	/// casts and sets its TEvent to be a <see cref="IPerformanceEvent"/>.
	/// </summary>
	/// <typeparam name="T">A type that implements <see cref="IPerformanceEvent"/></typeparam>
	public abstract class PerformanceEventHandler<T> : PerformanceEventHandler where T : IPerformanceEvent
	{
		public abstract void OnNext(T value);

		/// <summary>
		/// Override that automatically casts and sets its TEvent
		/// </summary>
		/// <param name="value">TEvent that is a IPerformanceEvent</param>
		public override void OnNext(IPerformanceEvent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			// Performance events that are not T are ignored.
			if (value is T) OnNext((T)value);
		}
	}

}
