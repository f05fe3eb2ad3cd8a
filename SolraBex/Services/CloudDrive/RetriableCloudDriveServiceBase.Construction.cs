using System;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Construction and retry settings of the cloud service wrappers.
    /// </summary>
    public abstract partial class RetriableCloudDriveServiceBase
    {
        private readonly IBackoffStrategy _backoffStrategy;

        /// <summary>
        /// For subclasses that set up nothing themselves; the network check and the settings-based
        /// defaults then need the other constructor.
        /// </summary>
        protected RetriableCloudDriveServiceBase()
        {
        }

        protected RetriableCloudDriveServiceBase(IAppSettings appSettings, Serilog.ILogger logger, INetworkDetector network, IAppStatus appStatus)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _network = network ?? throw new ArgumentNullException(nameof(network));
            _backoffStrategy = new ExponentialBackoffStrategy(
                () => 0,
                () => _appSettings.CloudDriveServiceBackOffFactor,
                () => TimeSpan.FromSeconds(1),
                () => TimeSpan.FromSeconds(_appSettings.CloudDriveServiceMaxBackOffInSeconds));
        }

        protected override IBackoffStrategy DefaultBackoffStrategy => _backoffStrategy ?? base.DefaultBackoffStrategy;

        protected override int DefaultMaxRetries => _appSettings?.CloudDriveServiceRetries ?? base.DefaultMaxRetries;
    }
}
