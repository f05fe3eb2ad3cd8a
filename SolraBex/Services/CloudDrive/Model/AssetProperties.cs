/*
 * Carries the asset type string that Newtonsoft reads from the JSON "assetType" property.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class AssetProperties
    {
        [JsonProperty("assetType")]
        public string AssetType { get; set; }
    }
}
