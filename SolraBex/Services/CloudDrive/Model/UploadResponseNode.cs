/*
 * Same shape as the legacy upload reply, but the error code comes from errorCode, the conflict
 * details from errorDetails, and their id list from conflictNodeIds.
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
    public class UploadResponseNode : Node, IUploadConflictNode
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errorDetails"), CanBeNull]
        public ConflictInfo Info { get; set; }

        /// <summary>
        /// Uses the same fallback as the legacy node: a direct nodeId wins, else the first of
        /// conflictNodeIds, else null when Info or both sources are missing.
        /// </summary>
        public string ConflictNodeId => Info?.NodeId ?? Info?.NodeIdList?.FirstOrDefault();
    }

    [ExcludeFromCodeCoverage]
    public class ConflictInfo
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("conflictNodeIds")]
        public System.Collections.Generic.List<string> NodeIdList { get; set; }
    }
}
