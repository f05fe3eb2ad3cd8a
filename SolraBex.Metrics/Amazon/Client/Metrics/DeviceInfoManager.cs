/*
 * Holds the device and locale values that the metrics pipeline reads. The constructor validates
 * the required strings and fills defaults for the optional ones, and the OS version is computed on
 * each read.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using NullGuard;

namespace Amazon.Client.Metrics {
    public class DeviceInfoManager {
        /// <summary>
        /// Stored as the marketplace id whenever the constructor receives null for it.
        /// </summary>
        const string DefaultMarketPlaceId = "UNKNOWN";

        public DeviceInfoManager(
            string deviceSerialNumber,
            string deviceType,
            string logFilesDirectory,
            string platform,
            string? marketplaceId = null,
            string? countryOfResidence = null) {
            // Only the four required strings are checked; the two optional ones may be null and
            // get defaults below.
            if (deviceSerialNumber == null) {
                throw new ArgumentNullException(nameof(deviceSerialNumber), "[NullGuard] deviceSerialNumber is null.");
            }

            if (deviceType == null) {
                throw new ArgumentNullException(nameof(deviceType), "[NullGuard] deviceType is null.");
            }

            if (logFilesDirectory == null) {
                throw new ArgumentNullException(nameof(logFilesDirectory), "[NullGuard] logFilesDirectory is null.");
            }
            
            if (platform == null) {
                throw new ArgumentNullException(nameof(platform), "[NullGuard] platform is null.");
            }

            DeviceSerialNumber = deviceSerialNumber;
            DeviceType = deviceType;
            LogFilesDirectory = logFilesDirectory;
            Platform = platform;
            MarketPlaceId = marketplaceId ?? DefaultMarketPlaceId;
            // Without an explicit country, the current region's two-letter ISO code is used, read
            // once at construction.
            CountryOfResidence = countryOfResidence ?? RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        public string DeviceSerialNumber { get; }
        public string DeviceType { get; }
        public string LogFilesDirectory { get; }
        /// <summary>
        /// Version.ToString(3) keeps major, minor and build, so an OS version of 10.0.19045.0
        /// yields "10.0.19045".
        /// </summary>
        public string SoftwareVersion => Environment.OSVersion.Version.ToString(3);
        public string Platform { get; }
        public string MarketPlaceId { get; }
        public string CountryOfResidence { get; }
    }
}
