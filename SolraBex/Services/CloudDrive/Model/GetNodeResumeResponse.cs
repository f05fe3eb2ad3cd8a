/*
 * Maps an upload-state JSON object onto typed fields: a state string, the node id, a content link
 * parsed as a Uri, the received and expected byte counts, the expected MD5 and a start time. The
 * byte counts are long, so sizes beyond the int range fit, and missing counts read as 0.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System;
    using System.Diagnostics.CodeAnalysis;
    using Infrastructure.Json;
    using JetBrains.Annotations;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage, UsedImplicitly]
    public class GetNodeResumeResponse
    {
        [JsonProperty("uploadState")]
        public string UploadState { get; set; }

        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("contentLink")]
        public Uri ContentLink { get; set; }

        [JsonProperty("receivedBytes")]
        public long ReceivedBytes { get; set; }

        [JsonProperty("expectedBytes")]
        public long ExpectedBytes { get; set; }

        [JsonProperty("expectedMd5")]
        public string ExpectedMd5 { get; set; }

        [JsonProperty("started")]
        public DateTimeOffset Started { get; set; }
    }
}
