/*
 * Maps a JSON aggregation response, which is a category name plus its list of AggregationMatch
 * entries, bound by Newtonsoft property names.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class AggregationResponse
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("aggregations")]
        public List<AggregationMatch> Aggregations { get; set; }
    }
}
