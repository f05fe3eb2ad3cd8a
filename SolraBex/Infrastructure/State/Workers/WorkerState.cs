using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
	/// <summary>
	/// State for an individual worker.
	/// </summary>
	public class WorkerState : ReactiveLiteObject, IWorkerState
	{
		private AggregatedWorkerState _state;

		/// <summary>
		/// A parameterless constructor leaves Worker null, which is why WorkerName uses
		/// null-conditional access.
		/// </summary>
		private WorkerState()
		{
		}

		/// <param name="worker">The worker to track.</param>
		public WorkerState([NotNull] IWorker worker)
		{
			if (worker == null)
			{
				throw new ArgumentNullException(nameof(worker), "[NullGuard] worker is null.");
			}

			// A new tracker starts as Stopped moving to Transitioning, so the first Refresh
			// records Transitioning as the previous state.
			PreviousState = AggregatedWorkerState.Stopped;
			State = AggregatedWorkerState.Transitioning;
			Worker = worker;
		}

		/// <summary>
		/// Gets the worker to which this state corresponds.
		/// </summary>
		[NotNull]
		public IWorker Worker { get; }

		/// <summary>
		/// Gets the type name of the worker.
		/// </summary>
		public string WorkerName => Worker?.GetType()?.Name;

		/// <summary>
		/// Gets the aggregated worker state.
		/// </summary>
		public AggregatedWorkerState State
		{
			get => _state;
			private set => this.RaiseAndSetIfChanged(ref _state, value);
		}

		/// <summary>
		/// Gets the previous aggregated worker state.
		/// </summary>
		public AggregatedWorkerState PreviousState { get; private set; }

		/// <summary>
		/// Gets a list of crashes for a given worker
		/// </summary>
		[CanBeNull]
		public LinkedList<DateTimeOffset> CrashReportingTimes { get; private set; }

		/// <summary>
		/// Reports a crash on a given worker
		/// </summary>
		public void ReportCrash([NotNull] Exception unhandledException, DateTimeOffset crashTime,
			DateTimeOffset crashExpirationTime)
		{
			if (unhandledException == null)
			{
				throw new ArgumentNullException(nameof(unhandledException), "[NullGuard] unhandledException is null.");
			}

			// The crash list is created lazily on the first crash, so it stays null for a worker
			// that has never crashed.
			CrashReportingTimes = CrashReportingTimes ?? new LinkedList<DateTimeOffset>();

			// log the exception
			App.Logger.Fatal(unhandledException, "Worker Crashed: " + Worker.GetType().FullName);

			// health metrics for worker crash: the generic crash metric + a worker specific crash metric
			App.AddHealthMetric(HealthMetrics.Fatal.WorkerCrash, 1);
			App.AddHealthMetric(Worker.WorkerCrashMetric, 1);

			// write the crash log for this exception
			App.WriteCrashLog(HealthMetrics.Crash.Background, unhandledException, Worker.WorkerCrashMetric.ToString());

			// get expired reporting times
			var entriesToRemove = CrashReportingTimes.Where(x => x < crashExpirationTime).ToList();

			// cleanup expired reporting times
			foreach (var entryToRemove in entriesToRemove)
			{
				// Removing by value drops the first matching node; expired times are collected
				// first because a LinkedList cannot be changed while it is being enumerated.
				CrashReportingTimes.Remove(entryToRemove);
			}

			// insert new time at head of list
			CrashReportingTimes.AddFirst(crashTime);
		}

		/// <summary>
		/// Reacts to changes in worker state.
		/// </summary>
		public void Refresh(AggregatedWorkerState newState)
		{
			// PreviousState has a private auto-property setter that raises nothing, so its change
			// notifications are raised by hand around the update. PreviousState must be captured
			// before State is overwritten, or both would hold the new value.
			RaisePropertyChanging(nameof(PreviousState));
			PreviousState = State;
			State = newState;
			RaisePropertyChanged(nameof(PreviousState));
		}
	}
}
