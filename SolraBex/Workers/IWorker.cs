/*
 * Base worker contract with asynchronous Start and Stop that report success, a settable
 * UnhandledException callback, and crash and restart metrics.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    public interface IWorker
    {
        HealthMetrics.WorkerCrash WorkerCrashMetric { get; }

        HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric { get; }

        Action<Exception> UnhandledException { get; set; }

        Task<bool> Start();

        Task<bool> Stop();
    }
}
