using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Region and language of the user: the signed-in customer's country (from sign-up) once known,
    /// otherwise the country and language of the system settings.
    /// </summary>
    public class Localization : ILocalization, Amazon.Auth.Map.ILocalization
    {
        private const string DefaultRegion = "US";
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public static IDictionary<string, RegionInfo> CloudDriveSupportedAmazonRegions { get; } =
            new Dictionary<string, RegionInfo>(StringComparer.OrdinalIgnoreCase)
            {
                { "AU", new RegionInfo { Pivot = Pivots.Region.AU } },
                { "BR", new RegionInfo { Pivot = Pivots.Region.BR } },
                { "CA", new RegionInfo { Pivot = Pivots.Region.CA } },
                { "CN", new RegionInfo { Pivot = Pivots.Region.CN } },
                { "DE", new RegionInfo { Pivot = Pivots.Region.DE, IsEuropeanUnion = true } },
                { "ES", new RegionInfo { Pivot = Pivots.Region.ES, IsEuropeanUnion = true } },
                { "FR", new RegionInfo { Pivot = Pivots.Region.FR, IsEuropeanUnion = true } },
                { "GB", new RegionInfo { Pivot = Pivots.Region.GB } },
                { "IT", new RegionInfo { Pivot = Pivots.Region.IT, IsEuropeanUnion = true } },
                { "JP", new RegionInfo { Pivot = Pivots.Region.JP } },
                { "US", new RegionInfo { Pivot = Pivots.Region.US } }
            };

        public Localization([NotNull] Mutable<ICustomerInfo> customerInfo)
        {
            _customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
        }

        /// <summary>
        /// Country of the system settings, e.g. "DE".
        /// </summary>
        public string Region => System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;

        /// <summary>
        /// Language of the system settings, e.g. "de-DE"; en-US when the system names none (the invariant culture).
        /// </summary>
        public string Culture => string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? "en-US" : CultureInfo.CurrentUICulture.Name;

        public string CustomerRegion => _customerInfo.TryInvoke()?.Region ?? Region;

        /// <summary>
        /// The supported region the customer is served from; US when the country has no own one.
        /// </summary>
        public string CloudDriveRegion => Supported(CustomerRegion) ?? DefaultRegion;

        /// <summary>
        /// The supported region of the system settings, for sign-in pages and metrics.
        /// </summary>
        public string AmazonRegion => Supported(Region) ?? DefaultRegion;

        public string AmazonCulture => Culture;

        public bool IsEuropeanUnion => LocalizationHelper.IsEuropeanUnion(CustomerRegion);

        public Pivots.Region RegionPivot =>
            CloudDriveSupportedAmazonRegions.TryGetValue(CustomerRegion, out var info) ? info.Pivot : Pivots.Region.RestOfWorld;

        private static string Supported(string region)
        {
            return CloudDriveSupportedAmazonRegions.ContainsKey(region) ? region.ToUpperInvariant() : null;
        }
    }
}
