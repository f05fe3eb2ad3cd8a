/*
 * Base for performance-counter readers. Each counter is created in the "Process" category for the
 * instance named by the current process id. If creation throws, the error is logged, one
 * CreateCounterError metric is added, and null is returned.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public abstract class Diagnostic
    {
        private static readonly string _instanceName = Process.GetCurrentProcess().Id.ToString();
        private const string ProcessCategoryName = "Process";

        protected static PerformanceCounter TryCreateCounter(string counterName)
        {
            try
            {
                return new PerformanceCounter(ProcessCategoryName, counterName, _instanceName);
            }
            catch (Exception e)
            {
                App.Logger.Error(e.Message);
                App.AddHealthMetric(HealthMetrics.Performance.CreateCounterError, 1);
                // Readers built on this turn a null counter into null values, which Aggregation
                // treats as unrecordable.
                return null;
            }
        }
    }
}
