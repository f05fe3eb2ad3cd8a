/*
 * Holds search metadata that Newtonsoft binds from JSON: the owner, node, cluster, thing and
 * location ids of a match, plus nested LocationInfo details. AggregationMatch exposes it as Data.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class SearchData
    {
        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("clusterName")]
        public string ClusterName { get; set; }

        [JsonProperty("thingId")]
        public string ThingId { get; set; }

        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        [JsonProperty("LocationInfo")]
        public LocationInfo LocationInfo { get; set; }
    }
}
