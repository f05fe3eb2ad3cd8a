/*
 * Extends Node with the message, error code and conflict info read from an upload reply, and
 * exposes a single conflicting node id through IUploadConflictNode.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Database.CloudDrive;
    using JetBrains.Annotations;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class LegacyUploadResponseNode : Node, IUploadConflictNode
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public string ErrorCode { get; set; }

        [JsonProperty("info"), CanBeNull]
        public LegacyConflictInfo Info { get; set; }

        /// <summary>
        /// Prefers the single nodeId; failing that, the first entry of nodeIds, so ["a","b"] gives
        /// "a". A null Info, an empty list or two absent sources all yield null.
        /// </summary>
        public string ConflictNodeId => Info?.NodeId ?? Info?.NodeIdList?.FirstOrDefault();
    }

    [ExcludeFromCodeCoverage]
    public class LegacyConflictInfo
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("nodeIds")]
        public System.Collections.Generic.List<string> NodeIdList { get; set; }
    }
}
