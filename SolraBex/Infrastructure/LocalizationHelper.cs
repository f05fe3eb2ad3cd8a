using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Helper methods that group regions together.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// Determines if the given <paramref name="region"/> is part of the EU.
        /// </summary>
        /// <param name="region">Amazon region.</param>
        /// <returns>If the region is part of the EU.</returns>
        public static bool IsEuropeanUnion([NotNull] string region)
        {
            // A region missing from the supported map, or marked deprecated, counts as non-EU even
            // if its info says otherwise.
            return Localization.CloudDriveSupportedAmazonRegions.TryGetValue(region, out RegionInfo regionInfo) &&
                !regionInfo.IsDeprecated &&
                regionInfo.IsEuropeanUnion;
        }
    }
}
