/*
 * Periodically aggregates app diagnostics on a background worker loop. The constructor creates one
 * Diagnostics object, exposes it through the property and gives that same object to the
 * aggregator, which is where each aggregation pass is collected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.DriveWindow;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.Diagnostics
{
	public sealed class AppPerformanceService : Workers.RunLoopWorker, IAppPerformanceService
	{
		readonly IAggregator _aggregator;

		public AppPerformanceService(IAppSettings appSettings, [AllowNull]IAppStatus appStatus, [AllowNull]IDriveWindowService driveWindowService, [AllowNull]TickTockTimer timer, [AllowNull]ILogger logger) : base(appSettings, timer, logger)
        {
	        // Must be assigned before the aggregator is built, or the aggregator would receive
	        // null.
	        Diagnostics = new Diagnostics();
	        _aggregator = new Aggregator(appSettings, appStatus, driveWindowService, Diagnostics);
        }

		public IDiagnostics Diagnostics { get; }

		public override Action<Exception> UnhandledException { get; set; }

		public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.Performance;

		public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.Performance;

		protected override async Task RunLoop(CancellationToken cancellationToken)
        {
	        while (!cancellationToken.IsCancellationRequested)
	        {
		        // Waiting first means the first aggregation runs one full interval after start.
		        // The interval is re-read on every pass, so a setting of 60 gives roughly one pass
		        // per minute. Cancellation during the wait throws instead of running a last pass.
		        await Task.Delay(TimeSpan.FromSeconds(AppSettings.AppPerformanceAggregationIntervalInSeconds), cancellationToken).ConfigureAwait(false);
				_aggregator.Aggregate();
	        }
        }
	}
}
