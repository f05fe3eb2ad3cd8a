using System.Collections.Generic;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// One page of a node search; NextToken is absent on the last page.
    /// </summary>
    public class ListNodesResponse
    {
        [JsonProperty("data")]
        public List<Node> Data { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }
    }

    /// <summary>
    /// One page of a folder's direct children.
    /// </summary>
    public class ListChildrenResponse : ListNodesResponse
    {
    }

    /// <summary>
    /// One page of the node ids the service asks to upload again.
    /// </summary>
    public class NodeIdListResponse
    {
        [JsonProperty("data")]
        public List<ReupdateNode> Data { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("nextToken")]
        public string NextToken { get; set; }
    }

    public class ReupdateNode
    {
        [JsonProperty("id")]
        public string NodeId { get; set; }
    }
}
