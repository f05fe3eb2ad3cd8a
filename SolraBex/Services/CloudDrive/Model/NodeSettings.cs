/*
 * Carries a node's hidden flag, which Newtonsoft binds from the JSON "hidden" property.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class NodeSettings
    {
        [JsonProperty("hidden")]
        public bool Hidden { get; set; }
    }
}
