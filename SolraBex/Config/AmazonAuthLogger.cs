/*
 * Adapts the auth library's logger interface to Serilog and to the app's health and business
 * metrics, choosing the level and destination from each call's arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    internal class AmazonAuthLogger : Auth.Map.ILogger
    {
        private readonly Serilog.ILogger _logger;

        public AmazonAuthLogger(Serilog.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Logs at Information when no exception is given, and otherwise at Error with the
        /// exception attached; a null message throws.
        /// </summary>
        public void WriteLog(string log, Exception ex = null)
        {
            if (log == null) throw new ArgumentNullException(nameof(log));

            if (ex == null)
            {
                _logger.Information(log);
            }
            else
            {
                _logger.Error(ex, log);
            }
        }

        public void WritePmetMetric(string counterName, long counterValue)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));

            // Example: a counter named "UseExistingAccessToken" goes only to the health metric, at
            // Debug; any other name, such as one with value 3, goes to the health metric at
            // Information and also to the business metric.
            var isAccessTokenReuse = counterName == "UseExistingAccessToken";
            var healthSeverity = isAccessTokenReuse
                ? Serilog.Events.LogEventLevel.Debug
                : Serilog.Events.LogEventLevel.Information;
            App.AddHealthMetric("AmazonAuth", new System.Collections.Generic.Dictionary<string, long>
                {
                    {counterName, counterValue}
                }, level: healthSeverity);

            if (!isAccessTokenReuse)
            {
                App.AddBusinessMetric(BusinessMetrics.AmazonAuth, counterValue, counterName, level: healthSeverity);
            }
        }
    }
}
