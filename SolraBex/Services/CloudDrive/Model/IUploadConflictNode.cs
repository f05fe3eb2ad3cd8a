/*
 * Describes an upload conflict: a settable message and error code, plus a read-only id of the
 * conflicting node, which may be null.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public interface IUploadConflictNode
    {
        string Message { get; set; }

        string ErrorCode { get; set; }

        [CanBeNull]
        string ConflictNodeId { get; }
    }
}
