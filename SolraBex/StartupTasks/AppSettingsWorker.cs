/*
 * Downloads JSON configuration layers from the settings CDN, merges them into one object and
 * writes it to app-settings.json in local storage, then repeats on a timer. Start runs one
 * refresh, then subscribes TimerTick. Each tick starts a background refresh unless one is still
 * running. A refresh first checks the network, then fetches five layers at once and merges them so
 * that more specific layers override broader ones. The first refresh that gets past the network
 * check also copies the connection limits from the settings into ServicePointManager, once per
 * process.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using ILogger = Serilog.ILogger;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks
{
    public class AppSettingsWorker : BaseSettingsWorker, IWorker
    {
        private readonly TickTockTimer _timer;
        private readonly IAppInfo _appInfo;
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly INetworkDetector _networkDetector;
        /// <summary>
        /// Set by TimerTick and cleared when its refresh task completes, so ticks that arrive
        /// during a slow refresh are dropped rather than queued.
        /// </summary>
        private bool _refreshing;
        private IDisposable _unsubscribeTimer;
        /// <summary>
        /// Static, so it is shared by every instance: only the first refresh in the process applies
        /// the ServicePointManager limits, and later settings changes do not reapply them.
        /// </summary>
        static bool _servicePointManagerInitialized = false;

        public AppSettingsWorker([NotNull] HttpClient client, [NotNull] TickTockTimer timer, [NotNull] IAppInfo appInfo,
            [NotNull] IAppSettings appSettings, [NotNull] IEnvironment env, [NotNull] INetworkDetector networkDetector, [NotNull] ILogger logger) : base(client, appInfo, env, logger)
        {
            _timer = timer;
            _appInfo = appInfo;
            _appSettings = appSettings;
            _networkDetector = networkDetector;
            _logger = logger;

            _refreshing = false;
        }

        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.AppSettings;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.AppSettings;
        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // The continuation does not inspect t, so the timer is subscribed even when the first
            // refresh faulted or was skipped for lack of network.
            return RefreshFromCloud().ContinueWith(t =>
            {
                // The interval is given as a function that reads SettingsRefreshTimeInSeconds, not
                // as a fixed TimeSpan.
                _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.SettingsRefreshTimeInSeconds), TimerTick, null, DateTimeOffset.Now);
                return true;
            });
        }

        public Task<bool> Stop()
        {
            // Only ends the timer subscription; a refresh already running is not cancelled.
            _unsubscribeTimer?.Dispose();
            return Task.FromResult(true);
        }

        private void TimerTick(DateTimeOffset tick)
        {
            if (_refreshing)
            {
                return;
            }
            _refreshing = true;
            // The flag is cleared in a continuation that runs whether the refresh succeeded or
            // faulted, so one failure does not block later ticks.
            Task.Run(() => RefreshFromCloud()).ContinueWith(t => _refreshing = false);
        }

        async Task RefreshFromCloud()
        {
            if (!_networkDetector.IsAvailable)
            {
                return;
            }
            await RefreshAppSettings().ConfigureAwait(false);
            // The flag is set even when RefreshAppSettings failed, because that method catches its
            // own errors; the limits then come from whatever _appSettings holds at this moment.
            if (!_servicePointManagerInitialized)
            {
                _servicePointManagerInitialized = true;
                global::System.Net.ServicePointManager.DefaultConnectionLimit = _appSettings.MaxNumberOfConcurrentNetworkConnections;
                global::System.Net.ServicePointManager.MaxServicePoints = _appSettings.MaxNumberOfServicePoints;
                global::System.Net.ServicePointManager.MaxServicePointIdleTime = _appSettings.MaxIdleTimeOfServicePointsInMilliseconds;
            }
        }

        public async Task RefreshAppSettings()
        {
            try
            {
                JObject allJson = null;
                JObject osJson = null;
                JObject osVersionJson = null;
                JObject appVersionJson = null;
                JObject deviceJson = null;
                // If any fetch faults, reading t.Result in its continuation throws, WhenAll
                // faults, and the catch below logs the error, so nothing is saved for that round
                // even if other layers arrived.
                await Task.WhenAll(
                    RefreshAppAllSettings().ContinueWith(t => allJson = t.Result),
                    RefreshOSModelSettings().ContinueWith(t => osJson = t.Result),
                    RefreshOSModelAndOSVersionSettings().ContinueWith(t => osVersionJson = t.Result),
                    RefreshAppVersionSettings().ContinueWith(t => appVersionJson = t.Result),
                    RefreshAppVersionAndDeviceSerialNumberSettings().ContinueWith(t => deviceJson = t.Result)
                ).ConfigureAwait(false);

                if (allJson == null && osJson == null && osVersionJson == null && appVersionJson == null && deviceJson == null)
                {
                    // none of them were fetched
                    return;
                }

                // Layers are copied in a fixed order (all, OS model, OS model and version, app
                // version, app version and serial), and each assignment replaces the whole value
                // for that name. For example, all.config with "a":{"b":1,"c":2} followed by an OS
                // model layer with "a":{"b":3} saves "a":{"b":3}; nested objects are not merged.
                var save = new JObject();

                if (allJson != null)
                {
                    foreach (var token in allJson.Properties())
                    {
                        save[token.Name] = token.Value;
                    }
                }
                if (osJson != null)
                {
                    foreach (var token in osJson.Properties())
                    {
                        save[token.Name] = token.Value;
                    }
                }
                if (osVersionJson != null)
                {
                    foreach (var token in osVersionJson.Properties())
                    {
                        save[token.Name] = token.Value;
                    }
                }
                if (appVersionJson != null)
                {
                    foreach (var token in appVersionJson.Properties())
                    {
                        save[token.Name] = token.Value;
                    }
                }
                if (deviceJson != null)
                {
                    foreach (var token in deviceJson.Properties())
                    {
                        save[token.Name] = token.Value;
                    }
                }

                // Layers that came back null are simply left out, so the saved file holds only
                // what this round fetched, not earlier contents.
                SaveAppSettings(save);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "There was a problem with refreshing the app settings.");
            }
        }

        public virtual void SaveAppSettings([NotNull] JObject settings)
        {
            var settingsPath = Path.Combine(_appInfo.LocalStoragePath, "app-settings.json");
            // Written beside it and moved over it, so the settings watcher sees the whole file once
            // (a reload while it was still being written failed, and no later change came).
            using (FileStream s = File.Open(settingsPath + ".new", FileMode.Create, FileAccess.Write, FileShare.None))
            using (StreamWriter sw = new StreamWriter(s, Encoding.UTF8))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.Indented;
                settings.WriteTo(writer);
            }
            // The overwrite flag replaces any existing file. If writing throws, this line is not
            // reached and the previous settings file stays as it was.
            File.Move(settingsPath + ".new", settingsPath, true);
            _logger.Information("updated {settingsName}\n{settings}", "app-settings.json", settings);
        }

        public Task<JObject> RefreshAppAllSettings()
        {
            var url = $"{_appSettings.SettingsCdnUrl}/config/all.config";
            return MakeHttpRequest(url);
        }


        public Task<JObject> RefreshOSModelAndOSVersionSettings()
        {
            // The doubled braces survive interpolation as a literal {0}, so the base helper
            // receives a template such as X/config/{0}.config to fill with its own key.
            var url = GetOSModelAndOSVersionUrl($"{_appSettings.SettingsCdnUrl}/config/{{0}}.config");
            return MakeHttpRequest(url);
        }

        public Task<JObject> RefreshOSModelSettings()
        {
            var url = GetOSModelUrl($"{_appSettings.SettingsCdnUrl}/config/{{0}}.config");
            return MakeHttpRequest(url);
        }


        public Task<JObject> RefreshAppVersionAndDeviceSerialNumberSettings()
        {
            var url = GetAppVersionAndDeviceSerialNumber($"{_appSettings.SettingsCdnUrl}/config/{{0}}.config");
            return MakeHttpRequest(url);
        }

        public Task<JObject> RefreshAppVersionSettings()
        {
            var url = GetAppVersionUrl($"{_appSettings.SettingsCdnUrl}/config/{{0}}.config");
            return MakeHttpRequest(url);
        }
        private Task<JObject> MakeHttpRequest(string url)
        {
            return MakeHttpRequest(url, async response =>
            {
                // A non-success status gives null without logging, which the merge treats as an
                // absent layer.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                // A body that does not parse as a JSON object is logged with its URL and likewise
                // becomes an absent layer.
                var json = await response.Content.TryReadAsJsonObjectAsync();
                if (json == null)
                {
                    _logger.Error("Failed to parse {0} from cloud.", url);
                    return null;
                }

                return json;
            }, null);
        }

    }
}
