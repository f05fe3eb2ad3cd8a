namespace Amazon.CloudDrive
{
    public interface ILocalization : Amazon.Auth.Map.ILocalization
    {
        string CustomerRegion { get; }
        string CloudDriveRegion { get; }
        string AmazonRegion { get; }
        string AmazonCulture { get; }

        bool IsEuropeanUnion { get; }

        /// <summary>
        /// Maps the region to the metrics pivot, which falls back to RestOfWorld when no other
        /// value applies.
        /// </summary>
        Pivots.Region RegionPivot { get; }

        /// <summary>
        /// Country and language of the system settings, e.g. "DE" and "de-DE".
        /// </summary>
        string Region { get; }
        string Culture { get; }
    }
}
