using System;
using System.Threading.Tasks;
using Serilog;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Diagnostics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Events.Models;
using Serilog.Events;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.StartupTasks;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	/// <summary>
	/// CloudDriveEventHandler that automatically casts and sets its TEvent.  For example, if
	/// you need a handler for just success-type events, you would use CloudDriveEventHandler&lt;SucessTransferEvent&gt;.
	/// This will type-cast any incoming ICloudDriveEvent objects into SucessTransferEvent objects and call OnNext;
	/// all other types are ignored.
	/// </summary>
	/// <typeparam name="T">A EventArgs that inherits from CloudDriveEventArgs</typeparam>
	public abstract class CloudDriveEventHandler<T> : CloudDriveEventHandler where T : ICloudDriveEvent
	{
		/// <summary>
		/// Events that are not T are silently skipped by the base OnNext below.
		/// </summary>
		public abstract void OnNext(T value);

		/// <summary>
		/// Override that automatically casts and sets its TEvent
		/// </summary>
		/// <param name="value">An type that implements ICloudDriveEvent</param>
		public override void OnNext(ICloudDriveEvent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			if (value is T) OnNext((T)value);
		}
	}

	/// <summary>
	/// AsyncCloudDriveEventHandler that automatically casts and sets its TEvent.  For example, if
	/// you need a handler for just success-type events, you would use AsyncCloudDriveEventHandler&lt;SucessTransferEvent&gt;.
	/// This will asynchronously type-cast any incoming ICloudDriveEvent objects into SucessTransferEvent object and call OnNext;
	/// all other types are ignored.
	/// </summary>
	/// <typeparam name="T">A EventArgs that inherits from CloudDriveEventArgs</typeparam>
	public abstract class AsyncCloudDriveEventHandler<T> : CloudDriveEventHandler where T : ICloudDriveEvent
	{
		public abstract Task OnNext(T value);

		/// <summary>
		/// Override that asynchronously and automatically casts and sets its TEvent
		/// </summary>
		/// <param name="value">An type that implements ICloudDriveEvent</param>
		public override void OnNext(ICloudDriveEvent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			// The returned Task is discarded, so the caller does not wait for the handler to
			// finish, and exceptions from the typed OnNext are not seen here.
			if (value is T) OnNext((T)value);
		}
	}

	/// <summary>
	/// Best practice is to create subclasses for automatic logging and retrying from
	/// the actual class you will use to register events.  This hides the generic typing
	/// and abstracts the complexity of CloudDriveEventHandling.
	/// </summary>
	public abstract class IntentEventHandler<TIntent> : CloudDriveEventHandler<TIntent> where TIntent : UserIntentEvent
	{
		/// <summary>
		/// Subclasses implement the intent action. It runs on the task-pool thread chosen by the
		/// base Subscribe.
		/// </summary>
		protected abstract void Execute(TIntent value);

		public override void OnNext(TIntent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			Execute(value);
		}
	}

	/// <summary>
	/// An asynchronous version of an IntentEventHandler
	/// </summary>
	public abstract class AsyncIntentEventHandler<TIntent> : AsyncCloudDriveEventHandler<TIntent> where TIntent : UserIntentEvent
	{
		protected abstract Task ExecuteAsync(TIntent value);

		public override async Task OnNext(TIntent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			// The continuation consumes the task's exception and writes a crash log tagged with
			// the event type. Because of this, a faulted ExecuteAsync does not fault OnNext.
			await ExecuteAsync(value).ContinueWith((t) =>
			{
				if (t.Exception != null)
				{
					App.WriteCrashLog(HealthMetrics.Crash.Intents, t.Exception, value.GetType().ToString());
				}
			}).ConfigureAwait(continueOnCapturedContext: false);
		}
	}

	/// <summary>
	/// CloudDriveEventhandler that accepts all events without acting on them.
	/// </summary>
	public class EventDatabaseEventHandler : CloudDriveEventHandler
	{
		public override void OnNext(ICloudDriveEvent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
		}
	}

	/// <summary>
	/// Event Handler that checks for network status
	/// </summary>
	public class NetworkDetectorEventHandler : CloudDriveEventHandler<ForceNetworkCheckEvent>
	{
		private readonly INetworkDetector _network;

		public NetworkDetectorEventHandler([NotNull] INetworkDetector network)
		{
			if (network == null)
			{
				throw new ArgumentNullException(nameof(network), "[NullGuard] network is null.");
			}
			_network = network;
		}

		public override void OnNext([NotNull] ForceNetworkCheckEvent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			// The returned task is not awaited. The check runs in the background and its result is
			// not observed here.
			_network.CheckAvailabilityAsync(false);
		}
	}
}
