using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.Models;
using System;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	/// <summary>
	/// Class that handles any <see cref="ICloudDriveEvent"/> that passes a <see cref="FileTransferCompletedEvent"/>
	/// back (<see cref="CloudDriveUploadCompletedEvent"/> or <see cref="CloudDriveDownloadCompletedEvent"/> for now).
	/// The completion event is passed and processed through the <see cref="IPerformanceEventHandler"/> flow, while
	/// the started event (<see cref="CloudDriveUploadStartedEvent"/> or <see cref="CloudDriveDownloadStartedEvent"/>
	/// for now) is passed and saved through the <see cref="IEventHandler{ICloudDriveEvent}"/> flow. The events states
	/// are passed to the implementation to aggregate the business metrics.
	/// </summary>
	public abstract class TransferPerformanceEventHandler<TTransferQueueEvent, TCompleted> : ICloudDriveEventHandler, IPerformanceEventHandler
		where TTransferQueueEvent : ICloudDriveEvent
		where TCompleted : FileTransferCompletedEvent
	{
		private readonly object _lock = new object();

		private IDisposable _cloudDriveSubscription;
		private IDisposable _performanceSubscription;
		/// <summary>
		/// _transferedCount and _transferedBytes are only changed under _lock, so a publish reads
		/// and clears them as one pair.
		/// </summary>
		private long _transferedCount;
		private long _transferedBytes;
		/// <summary>
		/// This is null until the first event arrives, so the first window starts at the first
		/// transfer seen and not at construction.
		/// </summary>
		private DateTimeOffset? _startedOn;

		[NotNull]
		public abstract string HealthName { get; }

		/// <summary>
		/// Tick periodically and send metrics only if thresholds are reached.
		/// </summary>
		protected void StartTickTock(TickTockTimer timer, Func<int> maxSeconds, Func<int> maxCount)
			=> timer.TickWhen((tick, lastRan) =>
			{
				// If file count limit is reached, send metrics.
				if (_transferedCount >= maxCount())
				{
					return true;
				}

				// If the timer reached the timeout since the last run, send metrics.
				return tick > lastRan + TimeSpan.FromSeconds(maxSeconds()) ? true : false;
			}, PublishBusinessMetric, null);

		/// <summary>
		/// Takes a snapshot of the counters under the lock, resets them, then builds the metric
		/// outside the lock. Nothing is published for an empty window, though the window still
		/// restarts.
		/// </summary>
		public void PublishBusinessMetric(DateTimeOffset endedOn)
		{
			DateTimeOffset startedOn;
			long driveUploadInstantiated, uploadBytes, duration;

			lock (_lock)
			{
				// If no event has set a start time, the window has zero length. For example, a 2.5
				// s window gives a FILE_DURATION of 2500.
				startedOn = _startedOn ?? endedOn;
				driveUploadInstantiated = _transferedCount;
				uploadBytes = _transferedBytes;

				// Reset the values right away for the next round.
				_startedOn = DateTimeOffset.UtcNow;
				_transferedBytes = 0;
				_transferedCount = 0;
			}

			// The duration is in whole milliseconds. Convert.ToInt64 rounds a fractional value
			// rather than truncating it.
			duration = Convert.ToInt64((endedOn - startedOn).TotalMilliseconds);

			// Send metrics.
			var metrics = new System.Collections.Generic.Dictionary<BusinessMetricFields, object>
			{
				{ BusinessMetricFields.EVENT_NAME, $"{HealthName}Success" },
				{ BusinessMetricFields.EVENT_COUNT, driveUploadInstantiated },
				{ BusinessMetricFields.FILE_SIZE_BYTES, uploadBytes },
				{ BusinessMetricFields.START_DATETIME_UTC, BusinessMetricEvent.FormatDate(startedOn) },
				{ BusinessMetricFields.END_DATETIME_UTC, BusinessMetricEvent.FormatDate(endedOn) },
				{ BusinessMetricFields.FILE_DURATION, duration }
			};
			if (driveUploadInstantiated > 0)
			{
				App.AddBusinessMetric(metrics, LogEventLevel.Information);
			}
		}

		private void TransferEventOnNext(TTransferQueueEvent metric)
		{
			// While a publish holds the lock, this event is dropped instead of waiting. Events
			// here only trigger a publish and carry no counts.
			if (System.Threading.Monitor.IsEntered(_lock))
			{
				// Ignore events until lock is released.
				return;
			}
			if (!_startedOn.HasValue)
			{
				_startedOn = DateTimeOffset.UtcNow;
			}

			// Try to publish metrics right away, just in case that the number of events is small.
			PublishBusinessMetric(DateTimeOffset.Now);
		}

		/// <summary>
		/// Only successful completions add to the count and bytes, so failed transfers never start
		/// a metric round.
		/// </summary>
		private void PerformanceOnNext(TCompleted metric)
		{
			// Do not record metrics from failed connection.
			if (!metric.Success)
			{
				return;
			}

			if (!_startedOn.HasValue)
			{
				_startedOn = DateTimeOffset.UtcNow;
			}
			lock (_lock)
			{
				_transferedCount++;
				_transferedBytes += metric.TotalBytes;
			}
		}

		public void Subscribe(IObservable<ICloudDriveEvent> provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider), "[NullGuard] provider is null.");
			}
			_cloudDriveSubscription = provider.OfType<TTransferQueueEvent>().Subscribe(TransferEventOnNext);
		}

		void IEventHandler<ICloudDriveEvent>.Unsubscribe()
			=> _cloudDriveSubscription?.Dispose();

		public void Subscribe(IObservable<IPerformanceEvent> provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider), "[NullGuard] provider is null.");
			}
			_performanceSubscription = provider.OfType<TCompleted>().Subscribe(PerformanceOnNext);
		}

		void IEventHandler<IPerformanceEvent>.Unsubscribe()
			=> _performanceSubscription?.Dispose();

		public void Dispose()
			=> Dispose(true);

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_performanceSubscription?.Dispose();
			}
		}
	}
}
