/*
 * Folder node metadata: the same fields as the shared metadata base, with the kind always
 * serialized as "FOLDER".
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public class CloudDriveFolderMetadata : CloudDriveMetadata
    {
        [JsonProperty("kind")]
        public override string Kind => "FOLDER";
    }
}
