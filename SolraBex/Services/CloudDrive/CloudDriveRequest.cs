/*
 * Abstract base for cloud drive requests that exposes a fixed resource version "V2", tagged for
 * JSON as resourceVersion.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public abstract class CloudDriveRequest
    {
        [JsonProperty("resourceVersion")]

        public static string ResourceVersion
        {
            get
            {
                return "V2";
            }
        }
    }
}
