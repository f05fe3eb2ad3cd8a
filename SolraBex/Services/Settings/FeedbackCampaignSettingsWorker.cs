/*
 * Fetches the feedback campaign configuration from the settings CDN and writes it as indented JSON
 * to feedback-campaign.config under local storage. Start runs one refresh and then subscribes to
 * TickTockTimer. Stop disposes that subscription. A tick that arrives while an earlier tick's
 * refresh is still running is dropped via the _refreshing flag. Each refresh is skipped when the
 * network is unavailable. Otherwise the top-level properties of the downloaded object are copied
 * into a new object and saved, and when no object comes back an empty one is written.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reactive;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Workers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NullGuard;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.Settings
{
    // Periodically refreshes the feedback campaign config and saves it to local storage.
    public class FeedbackCampaignSettingsWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly INetworkDetector _networkDetector;

        /// <summary>
        /// Set in Start's continuation; null before Start and after Stop.
        /// </summary>
        private IDisposable? _unsubscribeTimer;
        /// <summary>
        /// Set by TimerTick and cleared when its background refresh completes, so overlapping ticks
        /// skip instead of stacking refreshes.
        /// </summary>
        private bool _refreshing;

        public FeedbackCampaignSettingsWorker(HttpClient client,
            TickTockTimer timer,
            IAppInfo appInfo,
            IAppSettings appSettings,
            IEnvironment env,
            INetworkDetector networkDetector,
            ILogger logger) : base(client, appInfo, env, logger)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }

            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (env == null)
            {
                throw new ArgumentNullException(nameof(env));
            }

            if (networkDetector == null)
            {
                throw new ArgumentNullException(nameof(networkDetector));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _timer = timer;
            _appInfo = appInfo;
            _appSettings = appSettings;
            _networkDetector = networkDetector;

            _logger = logger;
            _refreshing = false;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.FeedbackCampaignSettings;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.FeedbackCampaignSettings;
        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // The timer is subscribed in a continuation that runs whether the initial refresh
            // succeeded or faulted, and Start reports true either way.
            return RefreshFromCloud().ContinueWith(t =>
            {
                // Passed as a function rather than a value, so the setting is read at each call
                // instead of being fixed when Start runs.
                Func<TimeSpan> delay = () => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds);
                _unsubscribeTimer = _timer.TickEvery(delay, TimerTick, null, DateTimeOffset.Now);
                return true;
            });
        }

        public Task<bool> Stop()
        {
            // The null-conditional dispose lets Stop run before Start or more than once without
            // error.
            _unsubscribeTimer?.Dispose();
            _unsubscribeTimer = null;
            return Task.FromResult(true);
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (_refreshing)
            {
                return;
            }

            _refreshing = true;

            // The refresh runs on the thread pool so the tick handler returns at once. The flag is
            // reset in a continuation that runs even if the refresh faults, so a failed refresh
            // does not block later ticks.
            Task.Run(RefreshFromCloud)
                .ContinueWith(t => _refreshing = false);
        }

        private async Task RefreshFromCloud()
        {
            if (!_networkDetector.IsAvailable)
            {
                return;
            }

            JObject? allJson = null;

            // The downloaded object, or null, is captured into allJson through the continuation.
            await RefreshCampaignSettings()
                .ContinueWith(t => allJson = t.Result)
                .ConfigureAwait(false);

            var configAggregateJson = new JObject();
            // A null result still produces a save, so the local file is overwritten with an empty
            // object.
            if (allJson != null)
            {
                foreach (var prop in allJson.Properties())
                {
                    configAggregateJson[prop.Name] = prop.Value;
                }
            }


            SaveSettings(configAggregateJson);
        }

        private void SaveSettings(JObject settings)
        {
            const string configFileName = "feedback-campaign.config";
            var filePath = Path.Combine(_appInfo.LocalStoragePath, configFileName);

            // FileMode.Create truncates any existing file, and FileShare.None keeps other handles
            // from opening it during the write.
            using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using (var writer = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    using (var jtw = new JsonTextWriter(writer))
                    {
                        jtw.Formatting = Formatting.Indented;
                        settings.WriteTo(jtw);
                    }
                }
            }

            // The whole saved object is logged along with the file name.
            _logger.Information("updated {settingsName}\n{settings}", configFileName, settings);
        }

        /// <summary>
        /// Makes an API call to download the feedback campaign config from Cloud Front.
        /// </summary>
        private Task<JObject> RefreshCampaignSettings()
        {
            // The remote path ends in the same file name that SaveSettings writes locally.
            var feedbackCampaignUrl = $"{_appSettings.SettingsCdnUrl}/config/feedback-campaign.config";
            return MakeHttpRequest(feedbackCampaignUrl, response => ConvertResponseToJson(response, feedbackCampaignUrl), null);
        }

        /// <summary>
        /// Returns the JavaScript Object Notation (JSON) for the given HttpResponseMessage.
        /// If no valid JSON is returned, this method returns null
        /// </summary>
        private async        Task<JObject?> ConvertResponseToJson(HttpResponseMessage response, string url)
        {
            // A non-success status returns null without logging. Only a body that cannot be read
            // as a JSON object is logged as an error.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var json = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
            if (json == null)
            {
                _logger.Error("Failed to parse " + url + " from cloud.");
                return null;
            }

            return json;
        }
    }
}
