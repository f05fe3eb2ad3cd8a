using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class AmazonPandaSettings : IPandaSettings
    {
        private readonly IAppSettings _appSettings;

        public AmazonPandaSettings(IAppSettings appSettings)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        /// <summary>
        /// The base URL, retry and timeout values are read from app settings on every access and
        /// are not cached.
        /// </summary>
        public string BaseUrl => _appSettings.TokenServiceUrl;
        public int PandaServiceMaxBackOffInSeconds => _appSettings.PandaServiceMaxBackOffInSeconds;
        public double PandaServiceBackOffFactor => _appSettings.PandaServiceBackOffFactor;
        public int PandaServiceRetries => _appSettings.PandaServiceRetries;
        public int PandaNetworkTimeoutInSeconds => _appSettings.PandaNetworkTimeoutInSeconds;
    }
}
