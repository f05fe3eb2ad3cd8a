/*
 * Stores and returns health and business metric records. A health metric has a name, named long
 * counters, an optional message and a Serilog level that defaults to Information. A business
 * metric is a map keyed by BusinessMetricFields.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Serilog.Events;

namespace Amazon.CloudDrive.Database.Metrics
{
  public interface IMetricsDatabase
  {
    IReadOnlyCollection<HealthMetricRecord> GetAllHealthMetrics();
    IReadOnlyCollection<BusinessMetricRecord> GetAllBusinessMetrics();
    void AddHealthMetric(string name, IDictionary<string, long> counters, string message = null, LogEventLevel level = LogEventLevel.Information);
    void AddBusinessMetric(IDictionary<BusinessMetricFields, object> fields);
  }
}
