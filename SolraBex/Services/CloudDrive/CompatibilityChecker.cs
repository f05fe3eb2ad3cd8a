/*
 * Downloads a minimum-supported-version JSON document from the configured updates URL and compares
 * the environment's OS and .NET versions against it. Returns the first requirement that is not
 * met, or None. Any failure along the way (a non-success status, missing fields or an exception)
 * is treated as compatible.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using Serilog;

using static System.Net.Http.HttpExtensions;


namespace Amazon.CloudDrive.Services.CloudDrive
{
    public class CompatibilityChecker : ICompatibilityChecker
    {
        private readonly HttpClient _client;
        private readonly IEnvironment _env;
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;

        public CompatibilityChecker(
            HttpClient client, IEnvironment env, ILogger logger, IAppSettings appSettings)
        {
            _client = client;
            _env = env;
            _logger = logger;
            _appSettings = appSettings;
        }

        /// <summary>
        /// The OS check runs before the .NET check, so if both fail only OS is reported. For
        /// example, OS 10.14 against a minimum of "10.15" returns OS.
        /// </summary>
        public async Task<IncompatibilityReason> CheckCompatibility()
        {
            try
            {
                var response = await _client
                    .GetAsync($"{_appSettings.UpdatesUrl}/update/min-supported.update").ConfigureAwait(false);

                // A failed request counts as compatible rather than blocking the app.
                if (!response.IsSuccessStatusCode)
                    return IncompatibilityReason.None;

                var minSupportedVersion = new JObject();
                if (response.Content != null)
                {
                    var responseJson = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
                    minSupportedVersion = responseJson;
                }

                // A missing or empty key skips that check. A malformed version string makes the
                // Version constructor throw, which lands in the catch and yields None.
                var minOsVersionString = minSupportedVersion?["CloudDriveMac"]?.ToString();
                if (!string.IsNullOrEmpty(minOsVersionString) && _env.OSVersion < new Version(minOsVersionString))
                    return IncompatibilityReason.OS;

                var dotNetOsVersionString = minSupportedVersion?["CloudDriveMacDotNet"]?.ToString();
                if (!string.IsNullOrEmpty(dotNetOsVersionString) &&
                    _env.DotNetVersion < new Version(dotNetOsVersionString))
                    return IncompatibilityReason.DotNet;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error excecuting compatibiltiy check");
            }

            return IncompatibilityReason.None;
        }
    }
}
