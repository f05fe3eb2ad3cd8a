/*
 * Signs the customer out, asking for a restart, when the current marketplace id appears in the
 * configured deprecated list. Start runs the check once right away and then again on a
 * TickTockTimer every SettingsRefreshTimeInSeconds. Stop disposes that timer subscription, so no
 * further checks run until the next Start.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Workers
{
    public class LogoutUnsupportedMarketplacesWorker : IWorker
    {
        readonly TickTockTimer _timer;
        readonly ILogger _logger;
        readonly IAppSettings _appSettings;
        readonly IDomainProvider _domainProvider;
        readonly ICustomerSignOut _signOut;

        /// <summary>
        /// Set by Start. It is null before Start and after Stop, so calling Stop twice only
        /// disposes once.
        /// </summary>
        IDisposable _subscription;

        public LogoutUnsupportedMarketplacesWorker([NotNull] TickTockTimer timer,
                                                   [NotNull] ILogger logger,
                                                   [NotNull] IAppSettings appSettings,
                                                   [NotNull] IDomainProvider domainProvider,
                                                   [NotNull] ICustomerSignOut signOut)
        {
            _timer = timer;
            _logger = logger;
            _appSettings = appSettings;
            _domainProvider = domainProvider;
            _signOut = signOut;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric
        {
            get => HealthMetrics.WorkerCrash.MarketplaceDeprecation;
        }

        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric
        {
            get => HealthMetrics.WorkerRestartedTooManyTimes.MarketplaceDeprecation;
        }

        public Action<Exception> UnhandledException { get; set; }

        [ExcludeFromCodeCoverage]
        public Task<bool> Start()
        {
            LogoutIfMarketplaceIsDeprecated();

            // The interval is passed as a function over the setting rather than as a fixed
            // TimeSpan.
            _subscription = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds),
                                             dto => LogoutIfMarketplaceIsDeprecated());

            return Task.FromResult(true);
        }

        [ExcludeFromCodeCoverage]
        public Task<bool> Stop()
        {
            _subscription?.Dispose();
            _subscription = null;
            return Task.FromResult(true);
        }

        async Task LogoutIfMarketplaceIsDeprecated()
        {
            var marketplaceId = _domainProvider.GetMarketplaceId();
            // With no marketplace id there is nothing to compare, so no sign-out happens.
            if (string.IsNullOrEmpty(marketplaceId))
            {
                return;
            }

            foreach (var deprecatedMarketplaceId in _appSettings.DeprecatedMarketplaceIds)
            {
                // Comparison ignores case, so "abc" matches a configured "ABC".
                if (marketplaceId.Equals(deprecatedMarketplaceId, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Information($"Logging out customer since MarketPlace: {marketplaceId} (https://wiki.example/index.php/MarketplaceID) is no longer supported");
                    // The sign-out is awaited before the loop moves on to the next configured id.
                    await _signOut.SignOut(shouldRestart: true).ConfigureAwait(false);
                }
            }
        }
    }
}
