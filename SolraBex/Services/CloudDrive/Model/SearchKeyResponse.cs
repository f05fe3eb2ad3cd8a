/*
 * Shapes a search reply: a page of Node results, a continuation token, a count, and aggregation
 * buckets grouped under four keys, each bucket pairing a match string with its count. The sealed
 * classes carry no logic, and any list stays null when its key is absent from the JSON.
 */
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using Infrastructure.Json;
    using Newtonsoft.Json;

    #endregion

    public sealed class SearchKeyResponse
    {
        [JsonProperty("data")]
        public List<Node> Data { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Null when the reply has no aggregations key, so callers reach the buckets only after a
        /// null check.
        /// </summary>
        [JsonProperty("aggregations")]
        public SearchKeyAggregations Aggregations { get; set; }
    }

    public sealed class SearchKeyAggregations
    {
        [JsonProperty("things")]
        public List<SearchKeyAggregationValue> Things { get; set; }

        [JsonProperty("location")]
        public List<SearchKeyAggregationValue> Location { get; set; }

        [JsonProperty("time")]
        public List<SearchKeyAggregationValue> Time { get; set; }

        [JsonProperty("favorite")]
        public List<SearchKeyAggregationValue> Favorite { get; set; }
    }

    public sealed class SearchKeyAggregationValue
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("match")]
        public string Match { get; set; }
    }
}
