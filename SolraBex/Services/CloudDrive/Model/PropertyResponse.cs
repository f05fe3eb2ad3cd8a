using System.Collections.Generic;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// A custom property of a node, stored under an owner and a key.
    /// </summary>
    public class PropertyResponse
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>Same as Value.</summary>
        [JsonIgnore]
        public string value => Value;

        [JsonProperty("nodeid")]
        public string Nodeid { get; set; }
    }

    public class ListPropertiesResponse
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("data")]
        public List<PropertyResponse> Data { get; set; }
    }
}
