/*
 * One reply from a changes feed: a checkpoint string, nodes left as raw JObject entries for later
 * parsing, and reset and end flags. IsSuccessStatusCode is computed and kept out of serialization.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Infrastructure.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    #endregion

    [ExcludeFromCodeCoverage]
    public class GetChangesResponse
    {
        [JsonProperty("reset")]
        public bool Reset { get; set; }

        [JsonProperty("checkpoint")]
        public string Checkpoint { get; set; }

        [JsonProperty("nodes")]
        public virtual List<JObject> Nodes { get; set; }

        [JsonProperty("end")]
        public bool End { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        /// <summary>
        /// End alone counts as success, so End true with StatusCode 0 or 500 still reports true;
        /// otherwise 200 through 299 pass, e.g. 204 passes and 300 fails.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccessStatusCode => End || (StatusCode >= 200 && StatusCode < 300);
    }
}
