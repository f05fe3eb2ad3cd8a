namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// A mutable struct, so each copy is independent and setting a property on a copy leaves the
    /// original unchanged.
    /// </summary>
    public struct MultipartUploadPartCompletedEvent : ICloudDriveEvent
    {
        /// <summary>
        /// The full path to the file associated with the part.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The node ID associated with the part.
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// The upload ID associated with the part.
        /// </summary>
        public string UploadId { get; set; }

        /// <summary>
        /// The part size in bytes.
        /// </summary>
        public long PartSize { get; set; }

        /// <summary>
        /// Speed the part was uploaded in Bytes per second.
        /// </summary>
        public long Bps { get; set; }

        /// <summary>
        /// The total parts count associated with the part.
        /// </summary>
        public int TotalPartsCount { get; set; }
    }
}
