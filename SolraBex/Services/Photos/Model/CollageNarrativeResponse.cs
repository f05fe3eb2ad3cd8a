/*
 * JSON models for a collage narrative reply. The "collageNarrative" object lists nodes, and each
 * node pairs a PhotoNode under "nodeInfo" with a FocalBox.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public sealed class CollageNarrativeResponse
    {
        [JsonProperty(PropertyName = "collageNarrative")]
        public CollageNarrative Collage { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class CollageNarrative
    {
        [JsonProperty(PropertyName = "nodes")]
        public List<NodeNarrative> Nodes { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class NodeNarrative
    {
        /// <summary>
        /// Stays null when the node carries no "focalBox" field.
        /// </summary>
        [JsonProperty(PropertyName = "focalBox")]
        public FocalBox FocalBox { get; set; }

        [JsonProperty(PropertyName = "nodeInfo")]
        public PhotoNode NodeInfo { get; set; }
    }

    /// <summary>
    /// Receives height, width, top and left as doubles with no range checks. A field missing from
    /// the JSON leaves its property at 0.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class FocalBox
    {
        [JsonProperty(PropertyName = "height")]
        public double HeightRatio { get; set; }

        [JsonProperty(PropertyName = "width")]
        public double WidthRatio { get; set; }

        [JsonProperty(PropertyName = "top")]
        public double TopRatio { get; set; }

        [JsonProperty(PropertyName = "left")]
        public double LeftRatio { get; set; }
    }
}
