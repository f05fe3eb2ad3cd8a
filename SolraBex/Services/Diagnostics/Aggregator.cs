/*
 * Samples process diagnostics into a set of running aggregations and periodically reports them as
 * health metrics. The aggregations are built once at construction, and only those whose value can
 * be read at that moment are kept. Each Aggregate call records one sample into every kept
 * aggregation. When the call count reaches the configured interval, Flush reports each
 * aggregation's rounded average and max, tagged with app and window state pivots, then resets
 * every aggregation and the count. The call counter must stay in step with each aggregation's own
 * Count, because that is how Flush detects intervals where some samples failed.
 */
using System.Collections.Generic;
using System;
using JetBrains.Annotations;
using Amazon.CloudDrive.UI.DriveWindow;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    /// <summary>
    /// Class <see cref="Aggregator"/> represents a mechanism to collected aggregated usage data.
    /// </summary>
    [UsedImplicitly]
    public sealed class Aggregator : IAggregator
    {
        private readonly IAppSettings _appSettings;
        private readonly IAppStatus _appStatus;
        private readonly IDriveWindowService _driveWindowService;
        private readonly IDiagnostics _diagnostics;
        private readonly IList<Aggregation> _aggregations;

        /// <summary>
        /// Number of Aggregate calls since the last flush; it is compared against each
        /// aggregation's Count to detect missed samples.
        /// </summary>
        private int _count;

        /// <summary>
        /// Initializes a new instance of the <see cref="Aggregator"/> class.
        /// </summary>
        /// <param name="appSettings">The app settings provider.</param>
        /// <param name="appStatus">The app status provider.</param>
        /// <param name="driveWindowService">The drive window service.</param>
        /// <param name="diagnostics">The diagnostics source.</param>
        public Aggregator(IAppSettings appSettings, IAppStatus appStatus, IDriveWindowService driveWindowService, IDiagnostics diagnostics)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }
            if (appStatus == null)
            {
                throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }
            if (driveWindowService == null)
            {
                throw new ArgumentNullException("driveWindowService", "[NullGuard] driveWindowService is null.");
            }
            if (diagnostics == null)
            {
                throw new ArgumentNullException("diagnostics", "[NullGuard] diagnostics is null.");
            }
            _appSettings = appSettings;
            _appStatus = appStatus;
            _driveWindowService = driveWindowService;
            _diagnostics = diagnostics;
            _aggregations = new List<Aggregation>();
            // Must run after _diagnostics is assigned, because TryAdd samples it to decide which
            // aggregations to keep.
            BuildAggregations();
        }

        /// <summary>
        /// Gets the collection of aggregations this instance maintains.
        /// </summary>
        public IEnumerable<Aggregation> Aggregations => _aggregations;

        /// <summary>
        /// Aggregate value from the <see cref="IDiagnostics"/> object given at construction. This will be done automatically at
        /// specified report frequency.
        /// </summary>
        public void Aggregate()
        {
            _count++;
            Record();

            // With an interval setting of 3, the third call flushes; a setting of 1 or less
            // flushes on every call.
            if (_count >= _appSettings.AppPerformanceAggregationIntervalReportingCount)
            {
                Flush();
            }
        }

        /// <summary>
        /// Seven candidates are tried. The normalized CPU entry divides the processor's
        /// TimePercentage by Environment.ProcessorCount, so 80 on a 4-processor machine records 20.
        /// The memory entries use OfMBValue, so 524288000 private bytes record 500.
        /// </summary>
        private void BuildAggregations()
        {
            // CPU total usage, available from any OS (desktop or mobile), will peak at (100%, number of cores) range.
            TryAdd(AggregationBuilder.OfValue(d => d.Processor.TimePercentage)
                                     .ForEvents(HealthMetrics.Performance.AbsoluteCpuTimePercentageAverage,
                                                HealthMetrics.Performance.AbsoluteCpuTimePercentageMax));

            // Normalized CPU usage should peak at 100% max.
            TryAdd(AggregationBuilder.OfValue(d => d.Processor.TimePercentage / Environment.ProcessorCount)
                                     .ForEvents(HealthMetrics.Performance.NormalizedCpuTimePercentageAverage,
                                                HealthMetrics.Performance.NormalizedCpuTimePercentageMax));

            // Thread and handle count, available from any OS (desktop or mobile).
            TryAdd(AggregationBuilder.OfValue(d => d.Processor.HandleCount).ForEvents(HealthMetrics.Performance.HandleCountAverage, HealthMetrics.Performance.HandleCountMax));
            TryAdd(AggregationBuilder.OfValue(d => d.Processor.ThreadCount).ForEvents(HealthMetrics.Performance.ThreadCountAverage, HealthMetrics.Performance.ThreadCountMax));

            // Memory counters, available from any OS (desktop or mobile).
            TryAdd(AggregationBuilder.OfMBValue(d => d.Memory.PrivateBytes).ForEvents(HealthMetrics.Performance.PrivateMBAverage, HealthMetrics.Performance.PrivateMBMax));
            TryAdd(AggregationBuilder.OfMBValue(d => d.Memory.VirtualBytes).ForEvents(HealthMetrics.Performance.VirtualMBAverage, HealthMetrics.Performance.VirtualMBMax));
            TryAdd(AggregationBuilder.OfMBValue(d => d.Memory.WorkingSetBytes).ForEvents(HealthMetrics.Performance.WorkingSetMBAverage, HealthMetrics.Performance.WorkingSetMBMax));
        }

        private void TryAdd(Aggregation aggregation)
        {
            // CanRecord reads the value once. If the factory throws, returns null or returns a
            // negative number at this point, the aggregation is dropped for the life of this
            // instance, even if later reads would succeed.
            if (!aggregation.CanRecord(_diagnostics))
            {
                return;
            }
            _aggregations.Add(aggregation);
        }

        private void Record()
        {
            foreach (var aggregation in _aggregations)
            {
                // Samples that fail or are negative are skipped inside Aggregation.Record, leaving
                // that aggregation's Count behind _count.
                aggregation.Record(_diagnostics);
            }
        }

        private void Flush()
        {
            // Will bucket this metric by app pivots.
            var appPivot = _appStatus.IsTransferring ? Pivots.AppState.Transferring : Pivots.AppState.Idle;
            var windowPivot = _driveWindowService.IsOpen ? Pivots.DriveWindowState.Open : Pivots.DriveWindowState.Closed;
            // Both pivots reflect state at flush time only, not across the sampled interval.
            var pivots = new Enum[] { appPivot, windowPivot };

            foreach (var aggregation in _aggregations)
            {
                // Only aggregations that recorded a value on every call of this interval are
                // reported. For example, with _count at 3, an aggregation whose counter failed
                // once has Count 2 and is skipped, yet it is still reset below, so its partial
                // data is dropped.
                if (_count == aggregation.Count)
                {
                    // Convert.ToInt64 rounds to the nearest whole number, with halves going to the
                    // even neighbour, so an average of 12.5 reports 12 and 13.5 reports 14.
                    var averageMetric = Convert.ToInt64(aggregation.Average);
                    var maxMetric = Convert.ToInt64(aggregation.Max);
                    // A negative rounded value goes to the crash log with both event names and
                    // values, and neither metric of that pair is reported.
                    if (averageMetric < 0 || maxMetric < 0)
                    {
                        var ex = new InvalidOperationException($@"Negative performance metric value encountered 
                                [({aggregation.AverageEventName}: '{averageMetric}'), ({aggregation.MaxEventName}: '{maxMetric}')]");
                        App.WriteCrashLog(HealthMetrics.Crash.NegativePerformance, ex);
                    }
                    else
                    {
                        App.AddHealthMetricWithPivots(aggregation.AverageEventName, pivots, averageMetric);
                        App.AddHealthMetricWithPivots(aggregation.MaxEventName, pivots, maxMetric);

                        if (aggregation.AverageEventName == HealthMetrics.Performance.NormalizedCpuTimePercentageAverage)
                        {
                            // Only the normalized CPU average also adds a count of 1 to its band,
                            // so each flush contributes a single band hit.
                            App.AddHealthMetricWithPivots(GetNormalizedCpuBand(averageMetric), pivots, 1);
                        }
                    }
                }

                // Reset runs for every aggregation, reported or not, so each interval starts from
                // zero.
                aggregation.Reset();
            }
            // Without this, the next Aggregate call would flush again immediately.
            _count = 0;
        }

        /// <summary>
        /// Maps a rounded percentage to a band using half-open ranges: 10 gives Band0to10, 11 gives
        /// Band11to15, 50 gives Band46to50, 75 gives Band51to75, and 76 or more gives Band76to100.
        /// Values below 0 fall into Band0to10.
        /// </summary>
        private static HealthMetrics.CpuBand GetNormalizedCpuBand(long cpuPercentage)
        {
            if (cpuPercentage < 11)
            {
                return HealthMetrics.CpuBand.Band0to10;
            }
            else if (cpuPercentage >= 11 && cpuPercentage < 16)
            {
                return HealthMetrics.CpuBand.Band11to15;
            }
            else if (cpuPercentage >= 16 && cpuPercentage < 21)
            {
                return HealthMetrics.CpuBand.Band16to20;
            }
            else if (cpuPercentage >= 21 && cpuPercentage < 26)
            {
                return HealthMetrics.CpuBand.Band21to25;
            }
            else if (cpuPercentage >= 26 && cpuPercentage < 31)
            {
                return HealthMetrics.CpuBand.Band26to30;
            }
            else if (cpuPercentage >= 31 && cpuPercentage < 36)
            {
                return HealthMetrics.CpuBand.Band31to35;
            }
            else if (cpuPercentage >= 36 && cpuPercentage < 41)
            {
                return HealthMetrics.CpuBand.Band36to40;
            }
            else if (cpuPercentage >= 41 && cpuPercentage < 46)
            {
                return HealthMetrics.CpuBand.Band41to45;
            }
            else if (cpuPercentage >= 46 && cpuPercentage < 51)
            {
                return HealthMetrics.CpuBand.Band46to50;
            }
            else if (cpuPercentage >= 51 && cpuPercentage < 76)
            {
                return HealthMetrics.CpuBand.Band51to75;
            }
            return HealthMetrics.CpuBand.Band76to100;
        }
    }
}
