using System;
using System.Threading;
using Amazon.CloudDrive.Helpers;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Splat;
using Foundation;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Information about the application.
    /// </summary>
    public class AppInfo : IAppInfo, Amazon.Auth.Map.IAppInfo
    {
        /// <summary>
        /// The serial number is generated once per process and is thread safe; every caller sees
        /// the same value.
        /// </summary>
        private static readonly Lazy<string> GetLazySerialNumber =
            new Lazy<string>(SerialNumberGenerator.GetSerialNumber, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// This name might be used for metrics.
        /// </summary>
        public string Name => "Amazon Photos";

        /// <summary>
        /// Name used for reporting data to Spectator.
        /// </summary>
        public string SpectatorName => @"com.amazon.clouddrive.mac";

        /// <summary>
        /// Same value as SpectatorName.
        /// </summary>
        public string PackageName => @"com.amazon.clouddrive.mac";

        /// <summary>
        /// Path to store local file system data.
        /// </summary>
        public string LocalStoragePath => Constants.LocalStoragePath;

        /// <summary>
        /// Path to store database.
        /// </summary>
        public string DatabaseStoragePath => Constants.DatabaseStoragePath;

        /// <summary>
        /// Location for log files.
        /// </summary>
        public string LogsPath => Constants.LogsPath;

        /// <summary>
        /// Location for hard crash files.
        /// </summary>
        public string CrashLogsPath => Constants.CrashLogsPath;

        /// <summary>
        /// Internal application name
        /// </summary>
        public string InternalAppName => @"CloudDriveDesktop";

        /// <summary>
        /// Location of the events and hard crashes to send to Backtrace.
        /// </summary>
        public string BacktraceReportsPath => Constants.BacktraceReportsPath;

        /// <summary>
        /// Location for thumbnails.
        /// </summary>
        public string ThumbnailsPath => Constants.ThumbnailPath;

        /// <summary>
        /// Location for this day thumbnails.
        /// </summary>
        public string ThisDayThumbnailsPath => Constants.ThisDayThumbnailPath;

        /// <summary>
        /// Application version number extracted from the info plist.
        /// </summary>
        public string AssemblyVersion =>
            (NSString) NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString(@"CFBundleShortVersionString"));

        /// <summary>
        /// Application commit hash extracted from the plist.
        /// </summary>
        public string CommitId => (NSString) NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString(@"CommitId"));

        /// <summary>
        /// Gets the release version of the application.
        /// </summary>
        /// <remarks>
        /// AssemblyVersion + CommitId e.g. 3.2692.0.0 + 53964d4813f34ac1c49a3c08851ffc52cb1bff8b = 3.2692.0.0.53964d4813f34ac1c49a3c08851ffc52cb1bff8b
        /// </remarks>
        public string Version => AssemblyVersion + @"." + CommitId;

        /// <summary>
        /// Event organization domain.
        /// </summary>
        public string PmetDomain => @"CloudDrive";

        /// <summary>
        /// Event subdomain.
        /// </summary>
        public string PmetSource => @"CloudDriveDesktop";

        /// <summary>
        /// A unique device ID, used when we connect to panda for tokens.  On Mac this is a DSN, generated but is static when user reinstalls the app on the same device.  Panda: 8178906
        /// </summary>
        public string DeviceSerialId => GetLazySerialNumber.Value;

        /// <summary>
        /// Devices are not registered under a device name through this interface.
        /// </summary>
        bool Amazon.Auth.Map.IAppInfo.RegisterDeviceNameWithPanda => false;

        /// <summary>
        /// Marked as a compile error so no code reads the device name through AppInfo; the customer
        /// settings hold it.
        /// </summary>
        [Obsolete("Don't use AppInfo.DeviceName, instead use CustomerSettings.DeviceName", true)]
        string Amazon.Auth.Map.IAppInfo.DeviceName => Locator.Current.GetService<ICustomerSettings>().DeviceName;

        /// <summary>
        /// Virtual so subclasses can supply a different device type ID.
        /// </summary>
        public virtual string DeviceTypeId => @"YOUR_DEVICE_TYPE_ID";

        /// <summary>
        /// Represents Mac's cloud drive client name to be registered and assigned to devices.
        /// </summary>
        public string HttpUserAgentName => "CloudDriveMac";
    }
}
