using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using Backtrace;
using Backtrace.Base;
using Backtrace.Interfaces;
using Backtrace.Model;
using Backtrace.Model.Database;
using Backtrace.Types;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Call this class to send hardcrashes and other events(non-fatal issues and crashes) to backtrace for symbolization.
    /// </summary>
    public class AmazonBacktraceClient
    {
        private const string BacktraceToken = @"YOUR_BACKTRACE_TOKEN";

        private const string CrashTypeKey = @"crashType";
        private const string AppVersionKey = @"appVersion";
        private const string ServiceRegionKey = @"serviceRegion";
        private const string DsnKey = @"dsn";

        private readonly IAppInfo _appInfo;
        private readonly Mutable<ICustomerInfo> _getCustomerInfo;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;

        private BacktraceClient _backtraceClient;

        public AmazonBacktraceClient([NotNull] Mutable<ICustomerInfo> getCustomerInfo, [NotNull] IAppInfo appInfo, [NotNull] IAppSettings appSettings, [NotNull] ILogger logger)
        {
            if (getCustomerInfo is null)
            {
                throw new ArgumentNullException(nameof(getCustomerInfo));
            }

            if (appInfo is null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (appSettings is null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _appInfo = appInfo;
            _getCustomerInfo = getCustomerInfo;
            _appSettings = appSettings;
            _logger = logger;

            // Initialization failures are logged, not thrown, so construction succeeds even when
            // the Backtrace client stays null.
            InitializeBacktrace();
        }

        /// <summary>
        /// Initialize the backtrace client. It handle hard crashes and logs.
        /// </summary>
        private void InitializeBacktrace()
        {
            try 
            {
                // Reports are stored under this path first and sent later, so crashes survive
                // going offline or a restart.
                var databaseSettings = new BacktraceDatabaseSettings(Constants.BacktraceReportsPath)
                {
                    MaxRecordCount = 500, // The max amount of reports that we will send in one session to backtrace.
                    AutoSendMode = true, // Automatically send reports when we are online
                    RetryBehavior = RetryBehavior.ByInterval
                };

                var database = new BacktraceDatabase(databaseSettings);
                var backtraceConfiguration = new BacktraceClientConfiguration(new BacktraceCredentials(_appSettings.CrashReportsUrl, BacktraceToken));

                // No minidumps are attached; reports carry only the exception and the attributes
                // below.
                _backtraceClient = new BacktraceClient(backtraceConfiguration, database)
                {
                    MiniDumpType = MiniDumpType.None
                };
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to initialize Backtrace client");
            }
        }

        /// <summary>
        /// Sends the crash report to Backtrace.
        /// </summary>
        /// <param name="e">The exception to report</param>
        /// <param name="crashType">The type of crash</param>
        /// <param name="factor">Factor to group the events, must be a string with any length</param>
        /// <param name="fingerprint">Fingerprint to group the events, must be a string with any length</param>
        /// <returns>The result object from Backtrace</returns>
        public async Task SendCrashReport([NotNull] Exception e, HealthMetrics.Crash crashType, string factor = null, string fingerprint = null)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Checked on every send, so turning the setting off takes effect without rebuilding
            // the client.
            if (!_appSettings.EnableBacktrace)
            {
                return;
            }

            // A missing customer info falls back to the unknown customer, so reports can still go
            // out before sign-in.
            var customerInfo = _getCustomerInfo.TryInvoke() ?? CustomerInfo.UnknownCustomer;

            var report = new BacktraceReport(
                e,
                new Dictionary<string, object>
                {
                    { CrashTypeKey, crashType.ToString() },
                    { AppVersionKey, _appInfo.Version },
                    { DsnKey, _appInfo.DeviceSerialId },
                    { ServiceRegionKey, customerInfo.ServiceRegion }
                });

            if (!string.IsNullOrEmpty(factor))
            {
                // Note: Frequency(number of different devices are affected) always takes precedence over rate

                // Set a Factor for grouping events by frequency(axis X) aka number of unique evaluated attribute tags(usually a deviceId), by default is null and it groups events by rate(axis Y).
                // Reference: https://support.saucelabs.com/hc/es/articles/115002020573-Custom-Grouping-Attributes-
                report.Factor = factor;
            }

            // The fingerprint is hashed with SHA256, so equal strings group together and raw text
            // does not leave the device.
            if (!string.IsNullOrEmpty(fingerprint))
            {
                // Set a Fingerprint to control precisely how events are grouped(any kind), by default is null and it groups events based on callstack and exception.
                // Reference: https://support.saucelabs.com/hc/es/articles/115002020573-Custom-Grouping-Attributes-
                report.Fingerprint = fingerprint.ToHashString(@"SHA256");
            }

            // Failures to send are only logged; callers reporting a crash never get a second
            // exception from here. This also catches the null reference when initialization
            // failed.
            try
            {
                await _backtraceClient.SendAsync(report).ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _logger.Error(x, $@"Failed to report crash to backtrace: {x}");
            }
        }
    }
}
