/*
 * Public entry point for recording metrics. The constructor validates its inputs and wires a
 * Serilog logger whose single sink writes entries into size-, count- and age-limited batch files
 * and uploads closed batches on a timer. Record turns each entry into a log event and writes it
 * through that logger, and CreateMetricEntry only builds an entry for callers to fill and record.
 * The configuration, device info and feedback provider are shared by the retention policy,
 * uploader and sink.
 */
using System;
using System.Net.Http;
using System.Text;
using Amazon.Client.Metrics.Events;
using Amazon.Client.Metrics.Infrastructure;
using Amazon.Client.Metrics.Serilog;
using Amazon.Client.Metrics.Uploader;
using Amazon.Client.Metrics.Util;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.RollingFileAlternate.Sinks.SizeRollingFileSink;
using ILogger = Serilog.ILogger;

namespace Amazon.Client.Metrics {
    public class MetricsService {
        readonly ILogger _logger;

        public MetricsService(
            IMetricsClientConfiguration metricsClientConfiguration,
            DeviceInfoManager deviceInfoManager,
            IFeedbackProvider feedbackProvider) {
            if (metricsClientConfiguration == null) {
                throw new ArgumentNullException(nameof(metricsClientConfiguration), "[NullGuard] metricsClientConfiguration is null.");
            }

            if (deviceInfoManager == null) {
                throw new ArgumentNullException(nameof(deviceInfoManager), "[NullGuard] deviceInfoManager is null.");
            }

            if (feedbackProvider == null) {
                throw new ArgumentNullException(nameof(feedbackProvider), "[NullGuard] feedbackProvider is null.");
            }

            _logger = BootstrapLogger(metricsClientConfiguration, deviceInfoManager, feedbackProvider);
        }

        public void Record(MetricEntry metricEntry) {
            if (metricEntry == null) {
                throw new ArgumentNullException(nameof(metricEntry), "[NullGuard] metricEntry is null.");
            }

            // The entry is serialized to JSON here, so later changes to metricEntry do not affect
            // what is written.
            _logger.Write(MetricEntrySerilogEvent.Fire(metricEntry));
        }

        public MetricEntry CreateMetricEntry(string program, string source)  {
            if (program == null) {
                throw new ArgumentNullException(nameof(program), "[NullGuard] program is null.");
            }
            
            if (source == null) {
                throw new ArgumentNullException(nameof(source), "[NullGuard] source is null.");
            }

            return new MetricEntry(program, source);
        }

        ILogger BootstrapLogger(IMetricsClientConfiguration metricsClientConfiguration, DeviceInfoManager deviceInfoManager, IFeedbackProvider feedbackProvider) {
            // One FileSystem instance is shared by the retention policy and the uploader.
            IFileSystem fileSystem = new FileSystem();

            IRetentionPolicy retentionPolicy = new RetentionPolicy(
                metricsClientConfiguration,
                deviceInfoManager,
                fileSystem,
                feedbackProvider);

            // The uploader gets its own HttpClient, created once per service.
            MetricBatchUploader metricBatchUploader = new(new HttpClient(), fileSystem, deviceInfoManager, feedbackProvider, metricsClientConfiguration);

            // Starts ticking every three seconds as soon as it is created; the sink subscribes to
            // it to schedule uploads.
            TickTockTimer timer = new();
            // The sink writes UTF-8 without a byte order mark.
            var logger = new LoggerConfiguration()
                .WriteTo.Sink(new AlternateRollingFileSink(
                    deviceInfoManager.LogFilesDirectory,
                    metricsClientConfiguration,
                    retentionPolicy,
                    metricBatchUploader,
                    timer,
                    feedbackProvider,
                    new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)))
                .CreateLogger();

            return logger;
        }
    }
}
