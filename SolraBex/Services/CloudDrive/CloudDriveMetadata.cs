/*
 * Shared JSON shape for Cloud Drive node metadata sent as a request body. Subclasses fix the
 * serialized kind, and every settable field is a reference or nullable type that stays null unless
 * assigned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public abstract class CloudDriveMetadata : CloudDriveRequest
    {
        [JsonProperty("kind")]
        public abstract string Kind { get; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("labels")]
        public List<string> Labels { get; set; }

        [JsonProperty("parents")]
        public List<string> Parents { get; set; }

        [JsonProperty("properties")]
        public JObject Properties { get; set; }

        [JsonProperty("restricted")]
        public bool? Restricted { get; set; }

        [JsonProperty("clientProperties")]
        public ClientProperties ClientProperties { get; set; }
    }
}
