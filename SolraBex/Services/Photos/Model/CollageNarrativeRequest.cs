/*
 * Request body serialised with a single "nodeList" string array. The constructor rejects null and
 * keeps the caller's array reference.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public sealed class CollageNarrativeRequest
    {
        public CollageNarrativeRequest(string[] nodeList)
        {
            if (nodeList == null) throw new ArgumentNullException(nameof(nodeList));

            NodeList = nodeList;
        }

        [JsonProperty(PropertyName = "nodeList")]
        public string[] NodeList { get; }
    }
}
