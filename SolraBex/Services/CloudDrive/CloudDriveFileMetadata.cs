using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Only md5, conflictResolution and size are file-specific; the shared fields come from the
    /// base class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CloudDriveFileMetadata : CloudDriveMetadata
    {
        /// <summary>
        /// Kind is fixed per subclass and has no setter, so every file request is serialized with
        /// "kind" set to FILE.
        /// </summary>
        [JsonProperty("kind")]
        public override string Kind => "FILE";

        /// <summary>
        /// The MD5 hash of a file.
        /// You can specify the MD5 value using the optional Content-MD5 HTTP header. If you provide an MD5 value and the MD5 hash of the uploaded file does not match the value you provide,
        /// the input/output (I/O) request fails with an 412 Precondition Failed response.
        /// 
        /// Pattern: ^[a-fA-F0-9]{32}$
        /// </summary>
        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// Defines the action to take on a file rename on conflict.
        /// 
        /// AUTORENAME = renames file “<filename> ~N” (N = number) until success
        /// ERROR = fails with a 409 Duplicate error
        /// </summary>
        [JsonProperty("conflictResolution")]
        public string ConflictResolution { get; set; }

        /// <summary>
        /// Size of the file in bytes
        /// </summary>
        [JsonProperty("size")]
        public long? Size { get; set; }
    }
}
