/*
 * Holds the string values for node asset types, kinds, purge reasons, resume states, statuses and
 * types. Each group is a static class of constants, and each class is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public static class NodeAssetType
    {
        public const string LiveVideo = "LIVE_VIDEO";
    }

    /// <summary>
    /// NodeKind.File and NodeKind.Group have the same strings as NodeType.File and NodeType.Group,
    /// so a value from either class compares equal to its counterpart.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class NodeKind
    {
        public const string File = "FILE";
        public const string Folder = "FOLDER";
        public const string Asset = "ASSET";
        public const string Group = "GROUP";
        public const string VisualCollection = "VISUAL_COLLECTION";
    }

    [ExcludeFromCodeCoverage]
    public static class NodePurgeReason
    {
        public const string Manual = "MANUAL";
        public const string ExpiredTrash = "EXPIRED_TRASH";
        public const string ExpiredTrial = "EXPIRED_TRIAL";
        public const string ExpiredLegacy = "EXPIRED_LEGACY";
    }

    [ExcludeFromCodeCoverage]
    public static class NodeResumeState
    {
        public const string RetryLater = "RETRY_LATER";
        public const string InProgress = "IN_PROGRESS";
        public const string ReadyForCompletion = "READY_FOR_COMPLETION";
        public const string Completed = "COMPLETED";
        public const string Failed = "FAILED";
        public const string Expired = "EXPIRED";
    }

    /// <summary>
    /// INodeService uses NodeStatus.Available as the default status filter for GetChildren and
    /// GetDirectChildCount, and NodeKind.Folder as the default kind for GetParent.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class NodeStatus
    {
        public const string Available = "AVAILABLE";
        public const string Pending = "PENDING";
        public const string Trash = "TRASH";
        public const string Purged = "PURGED";
    }

    [ExcludeFromCodeCoverage]
    public static class NodeType
    {
        public const string File = "FILE";
        public const string Group = "GROUP";
        /// <summary>
        /// Source is written in mixed case, unlike every other value in this file, so a
        /// case-sensitive comparison must use this exact spelling.
        /// </summary>
        public const string Source = "Source";
    }
}
