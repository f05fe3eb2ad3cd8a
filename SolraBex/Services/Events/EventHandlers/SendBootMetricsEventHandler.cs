using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.StartupTasks;
using JetBrains.Annotations;
using Serilog;
using System;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
	/// <summary>
	/// A handler to send the boot metrics when the first queries are successful.
	/// </summary>
	public class SendBootMetricsEventHandler : CloudDriveEventHandler
	{
		private readonly ILogger _logger;
		public SendBootMetricsEventHandler(ILogger logger)
			=> _logger = logger ?? throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");

		public override void OnNext(ICloudDriveEvent value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
			}
			// When the first change set is successfully fetched, stop the boot time and send the
			// metric. Unsubscribe after to make sure to never send it again.
			if (value is CloudDriveGetChangesStartCompletedEvent)
			{
				BootPerformanceTasks.StopBootStopwatch();
				SendMetrics();
			}
		}

		public void SendMetrics()
		{
			// If either timestamp is missing, the method returns early and the handler stays
			// subscribed, so a later change-set event can try again.
			if (BootPerformanceTasks.BootTime == null)
			{
				_logger.Warning("No value for boot time metric, skipping sending boot metrics.");
				return;
			}
			if (BootPerformanceTasks.OnBoardingTime == null)
			{
				_logger.Warning("No value for onboaring time metric, skipping sending boot metrics.");
				return;
			}
			// When the cold or warm state is unknown, it is reported as a warm boot.
			var isColdBoot = BootPerformanceTasks.ColdBoot ?? false;
			// The reported value is the boot time minus the onboarding time, in whole seconds. For
			// example, 42.6 s minus 10.0 s is sent as 33.
			var time = BootPerformanceTasks.BootTime.Value - BootPerformanceTasks.OnBoardingTime.Value;
			App.AddHealthMetric(isColdBoot ? HealthMetrics.Startup.ColdBootInSeconds : HealthMetrics.Startup.WarmBootInSeconds, Convert.ToInt64(time.TotalSeconds));
			// Unsubscribing here makes a successful send happen at most once.
			Unsubscribe();
		}
	}
}
