/*
 * Tracks a pausable worker's state and adds a pause source, which each refresh stores before
 * passing the aggregated state to the base refresh.
 */
using System;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
	public sealed class PausableWorkerState : WorkerState, IPausableWorkerState
	{
		public PausableWorkerState([NotNull] IPausableWorker worker) : base(worker)
		{
			if (worker == null)
			{
				throw new ArgumentNullException(nameof(worker), "[NullGuard] worker is null.");
			}
		}

		#region IPausableWorkerState implementation
		public void Refresh(AggregatedWorkerState state, PauseSource pauseSource = PauseSource.None)
		{
			// Calling without a pause source resets it to None.
			PauseSource = pauseSource;
			base.Refresh(state);
		}

		private PauseSource _pauseSource;
		/// <inheritdoc />
		public PauseSource PauseSource
		{
			get { return _pauseSource; }
			// ReactiveUI raises a change notification only when the value differs.
			private set { this.RaiseAndSetIfChanged(ref _pauseSource, value); }
		}
		#endregion
	}
}
