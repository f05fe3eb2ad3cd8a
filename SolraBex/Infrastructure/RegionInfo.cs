namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Describes a service region.
    /// </summary>
    public struct RegionInfo
    {
        /// <summary>
        /// A value type, so copies do not share changes; set a field on the stored instance, not a
        /// copy.
        /// </summary>
        public Pivots.Region Pivot { get; set; }

        public bool IsEuropeanUnion { get; set; }

        public bool IsDeprecated { get; set; }
    }
}
