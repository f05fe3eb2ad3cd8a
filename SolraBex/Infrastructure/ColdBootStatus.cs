namespace Amazon.CloudDrive.Infrastructure
{
	using System;
	using System.Linq;
	using System.Reactive.Linq;
	using System.Threading.Tasks;
	using CloudDrive.Database;
	using Helpers;
	using Newtonsoft.Json.Linq;
	using ReactiveUI;
	using Services;

	/// <summary>
	/// Implementation of ColdBootStatus
	/// </summary>
	public class ColdBootStatus : ReactiveLiteObject, IColdBootStatus
	{
		private long _fetchingTotalNodesLock;
		IDisposable _coldBootingSubscription;
		IDisposable _progressUpdateSubscription;
		private readonly IAppStatus _appStatus;
		private readonly ICloudDriveService _cloudDriveService;
		private readonly ICloudDriveDatabase _cloudDriveDatabase;
		private readonly ISchedulers _schedulers;
		private readonly ICloudDriveChangesService _cloudDriveChangesService;
		private readonly object _progressUpdateLock = new object();
		private int _totalNodes;
		private double _progress;
		private ColdBootState _coldBootState;

		/// <summary>
		/// Constructs the ColdBootStatus, collecting all needed dependencies - takes an ISchedulers which is used to subscribe everything once this object is constructed
		/// </summary>
		/// <param name="appStatus">object containing initial App</param>
		/// <param name="cloudDriveService">object containing CloudDrive Service methods</param>
		/// <param name="cloudDriveDatabase">object containing database methods</param>
		/// <param name="cloudDriveChangesService">object containing changes service methods</param>
		/// <param name="schedulers">task pol scheduler for observing</param>
		public ColdBootStatus(IAppStatus appStatus, ICloudDriveService cloudDriveService, ICloudDriveDatabase cloudDriveDatabase, ICloudDriveChangesService cloudDriveChangesService, ISchedulers schedulers)
		{
			if (appStatus == null)
			{
				throw new ArgumentNullException(nameof(appStatus));
			}

			if (cloudDriveService == null)
			{
				throw new ArgumentNullException(nameof(cloudDriveService));
			}

			if (cloudDriveDatabase == null)
			{
				throw new ArgumentNullException(nameof(cloudDriveDatabase));
			}

			if (cloudDriveChangesService == null)
			{
				throw new ArgumentNullException(nameof(cloudDriveChangesService));
			}

			if (schedulers == null)
			{
				throw new ArgumentNullException(nameof(schedulers));
			}

			_appStatus = appStatus;
			_cloudDriveService = cloudDriveService;
			_cloudDriveDatabase = cloudDriveDatabase;
			_cloudDriveChangesService = cloudDriveChangesService;
			_schedulers = schedulers;
		}

		/// <summary>
		/// Start observing initial ColdBoot tasks
		/// </summary>
		public void StartObservingColdBoot()
		{
			_coldBootingSubscription?.Dispose();
			_progressUpdateSubscription?.Dispose();

			// The lock is released again after the count completes or fails, so progress reporting
			// can begin. Until the count is known, progress is not reported.
			Task.Run(() => UpdateTotalNodes())
				.ContinueWith(
					t =>
					{
						if (t.Exception != null)
						{
							App.Logger.Error(t.Exception, "Failed to get total nodes in customer's account to calculate ColdBoot's progress");
						}

						Interlock.Unlock(ref _fetchingTotalNodesLock);
					});

			_coldBootingSubscription = _appStatus.Changed.ObserveOn(_schedulers.TaskpoolScheduler).Subscribe(s =>
			{
				// Each app status change restarts the tracking of progress.
				ColdBootState =  s.IsColdBooting ? ColdBootState.InProgress : ColdBootState.Complete;
				if (s.IsColdBooting)
				{
					_progressUpdateSubscription?.Dispose();
					_progressUpdateSubscription =
						_cloudDriveChangesService.NodesChanged.Where(nodes => nodes.Count > 0).Buffer(TimeSpan.FromSeconds(2)).ObserveOn(_schedulers.TaskpoolScheduler).Subscribe(_ => OnChangesReceived());
				}
				else
				{
					Stop();
				}
			});
		}

		/// <inheritdoc />
		public double ProgressValue
		{
			get
			{
				return _progress;
			}

			private set
			{
				this.RaiseAndSetIfChanged(ref _progress, value);
			}
		}

		/// <inheritdoc />
		public ColdBootState ColdBootState
		{
			get
			{
				return _coldBootState;
			}

			private set
			{
				this.RaiseAndSetIfChanged(ref _coldBootState, value);
			}
		}

		/// <summary>
		/// Stops observing coldboot
		/// </summary>
		private void Stop()
		{
			ColdBootState = ColdBootState.Complete;
			lock (_progressUpdateLock)
			{
				ProgressValue = 1;
			}

			_coldBootingSubscription?.Dispose();
			_progressUpdateSubscription?.Dispose();
			_progressUpdateSubscription = null;
		}

		private void OnChangesReceived()
		{
			// prevents multiple API calls to the List Nodes API when multiple change events are streamed in
			if (Interlock.IsLocked(ref _fetchingTotalNodesLock))
			{
				App.Logger.Debug("No progress to report till we have total nodes.");
				return;
			}

			// Avoids dividing by zero by stopping our updates immediately.
			// Also in the (unlikely) case customer has zero nodes ColdBoot status should complete immediately.
			if (_totalNodes == 0)
			{
				Stop();
				return;
			}

			lock (_progressUpdateLock)
			{
				// Progress is local nodes divided by total nodes, clamped to 0–1. For example, 250
				// / 1000 gives 0.25, and 1200 / 1000 gives 1.
				ProgressValue = Math.Max(Math.Min((double)_cloudDriveDatabase.GetNodesCount() / _totalNodes, 1), 0);
			}
		}

		private async Task UpdateTotalNodes()
		{
			// fail silently if another call is still being processed
			if (!Interlock.TryLock(ref _fetchingTotalNodesLock))
			{
				return;
			}

			try
			{
				// The total is the number of nodes in the returned Data list.
				var listNodesResponse = await _cloudDriveService.ListNodes(null, null, null, 1, null, null).ConfigureAwait(continueOnCapturedContext: false);
				_totalNodes = listNodesResponse.Data.Count;
			}
			finally
			{
				Interlock.Unlock(ref _fetchingTotalNodesLock);
			}
		}

		/// <summary>
		/// This Dispose expects method to override in case extension of this type is needed.
		/// </summary>
		/// <param name="disposing">
		/// Whether we're disposing managed resources
		/// </param>
		protected override void Dispose(bool disposing)
		{
			Stop();
			base.Dispose(disposing);
		}
	}
}
