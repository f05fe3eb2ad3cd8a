/*
 * Holds the upper-case underscore error strings for node operations, covering quota, network,
 * duplicate, conflict, lookup, permission and parent errors.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public static class NodeErrorCode
    {
        public const string NoActiveSubscriptionFound = "NO_ACTIVE_SUBSCRIPTION_FOUND";
        public const string InsufficientStorage = "INSUFFICIENT_STORAGE";
        public const string NetworkTimeout = "NETWORK_TIMEOUT";
        public const string MaxRetriesExceeded = "MAX_RETRIES_EXCEEDED";
        /// <summary>
        /// Duplicate content in the drive
        /// </summary>
        public const string Md5Duplicate = "MD5_DUPLICATE";
        /// <summary>
        /// NameConflict and LocalIdConflict have values that differ from their member names,
        /// NAME_ALREADY_EXISTS and ID_ALREADY_EXISTS, so a code must be compared against the
        /// constant.
        /// </summary>
        public const string NameConflict = "NAME_ALREADY_EXISTS";
        public const string LocalIdConflict = "ID_ALREADY_EXISTS";
        public const string NodeNotFound = "NODE_NOT_FOUND";
        /// <summary>
        /// Every permission code below starts with this prefix. A StartsWith check against it
        /// matches all eight, from INSUFFICIENT_PERMISSION_FOR_MOVE through
        /// INSUFFICIENT_PERMISSION_FOR_UPDATE_CONTENT.
        /// </summary>
        public const string InsufficientPermissionsPrefix = "INSUFFICIENT_PERMISSION_";
        public const string InsufficientPermissionsForMove = "INSUFFICIENT_PERMISSION_FOR_MOVE";
        public const string InsufficientPermissionsForUpdateMetadata = "INSUFFICIENT_PERMISSION_FOR_UPDATE_METADATA";
        public const string InsufficientPermissionsForTrashRestore = "INSUFFICIENT_PERMISSION_FOR_TRASH_RESTORE";
        public const string InsufficientPermissionsForPurge = "INSUFFICIENT_PERMISSION_FOR_PURGE";
        public const string InsufficientPermissionsForDownload = "INSUFFICIENT_PERMISSION_FOR_DOWNLOAD";
        public const string InsufficientPermissionsForShare = "INSUFFICIENT_PERMISSION_FOR_SHARE";
        public const string InsufficientPermissionsForAddChild = "INSUFFICIENT_PERMISSION_FOR_ADD_CHILD";
        public const string InsufficientPermissionsForUpdateContent = "INSUFFICIENT_PERMISSION_FOR_UPDATE_CONTENT";
        /// <summary>
        /// These three parent codes have PascalCase counterparts in UploadServiceErrorCode, and the
        /// two spellings do not compare equal.
        /// </summary>
        public const string ParentNodeIdNotFound = "PARENT_NODE_ID_NOT_FOUND";
        public const string ParentNodeInTrash = "PARENT_NODE_IN_TRASH";
        public const string InvalidParent = "INVALID_PARENT";
    }
}
