/*
 * Base class for workers that fetch settings over HTTP. Callers build request URLs by filling
 * placeholder {0} of a format string with the app version, device serial id, OS model or OS
 * version, either alone or joined with hyphens. The requests are GETs through one shared
 * HttpClient, and each response is handed to a caller callback. Failures are logged rather than
 * thrown: the generic request returns a fallback value, and the bool request also logs when the
 * callback reports false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.Win32;
using Serilog;


namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class BaseSettingsWorker
    {
        private readonly HttpClient _client;
        protected BaseSettingsWorker(HttpClient client,
                                     IAppInfo appInfo,
                                     IEnvironment environment,
                                     ILogger logger)
        {
            _client = client;
            AppInfo = appInfo;
            Environment = environment;
            Logger = logger;
        }

        [NotNull]
        protected IAppInfo AppInfo { get; private set; }

        [NotNull]
        protected IEnvironment Environment { get; private set; }

        [NotNull]
        protected ILogger Logger { get; private set; }


        [NotNull]
        public string GetAppVersionUrl([NotNull] string format)
        {
            // For example, format "v{0}.json" with a version that prints as 1.2.3 gives
            // "v1.2.3.json". Only placeholder {0} is filled, so a format that uses {1} throws
            // FormatException.
            return string.Format(format, AppInfo.Version);
        }

        [NotNull]
        public string GetAppVersionAndDeviceSerialNumber([NotNull] string format)
        {
            return string.Format(format, AppInfo.Version + "-" + AppInfo.DeviceSerialId);
        }


        [NotNull]
        public string GetAppVersionAndOSModelUrl([NotNull] string format)
        {
            return string.Format(format, AppInfo.Version + "-" + Environment.OSModel);
        }

        [NotNull]
        public string GetAppVersionAndOSModelAndOSVersionUrl([NotNull] string format)
        {
            // ToString(2) keeps only the major and minor parts. With model X and OS version
            // 10.0.19041, the inserted text is "<app version>-X-10.0".
            return string.Format(format, AppInfo.Version + "-" + Environment.OSModel + "-" + Environment.OSVersion.ToString(2));
        }

        [NotNull]
        public string GetOSModelUrl([NotNull] string format)
        {
            return string.Format(format, Environment.OSModel);
        }

        [NotNull]
        public string GetOSModelAndOSVersionUrl([NotNull] string format)
        {
            return string.Format(format, Environment.OSModel + "-" + Environment.OSVersion.ToString(2));
        }

        [CanBeNull]
        public async Task<T> MakeHttpRequest<T>([NotNull] string url, [NotNull] Func<HttpResponseMessage, Task<T>> doThis, T defaultValue = default)
        {
            T result;

            try
            {
                // GetAsync does not throw on non-success status codes, so every response,
                // including 404 or 500, reaches doThis, and the callback must check the status
                // itself.
                var response = await _client.GetAsync(url).ConfigureAwait(false);

                result = await doThis(response).ConfigureAwait(false);
            }
            catch (WebException)
            {
                Logger.Warning("There was a problem with {0}.", url);

                result = defaultValue;
            }
            catch (Exception e)
            {
                Logger.Error(e, "There was a problem with {0}.", url);

                result = defaultValue;
            }

            return result;
        }

        public async Task MakeHttpRequest([NotNull] string url, [NotNull] Func<HttpResponseMessage, Task<bool>> doThis)
        {
            try
            {
                var response = await _client.GetAsync(url).ConfigureAwait(false);

                var result = await doThis(response).ConfigureAwait(false);

                // A false result from the callback gets the same warning as a failed request.
                // Nothing is returned to the caller, so the caller cannot tell success from
                // failure.
                if (result == false)
                {
                    Logger.Warning("There was a problem with {0}.", url);
                }
            }
            catch (WebException)
            {
                Logger.Warning("There was a problem with {0}.", url);
            }
            catch (Exception e)
            {
                Logger.Error(e, "There was a problem with {0}.", url);
            }
        }

        public Version OSVersion => Environment.OSVersion;
    }
}
