/*
 * Describes one cover entry from JSON: its id, whether it is the default cover, and the id of its
 * owner.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class Cover
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }
    }
}
