/*
 * Multipart upload states. The EnumMember values are the strings that EnumMember-aware serializers
 * read and write, so changing a Value changes the expected text.
 */
using System.Runtime.Serialization;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public enum MultipartUploadStatus
    {
        [EnumMember(Value = "UPLOAD_IN_PROGRESS")]
        InProgress,

        [EnumMember(Value = "UPLOAD_COMPLETING")]
        Completing,

        [EnumMember(Value = "UPLOAD_SUCCEEDED")]
        Succeeded,

        [EnumMember(Value = "UPLOAD_FAILED")]
        Failed,

        [EnumMember(Value = "UPLOAD_ABORTED")]
        Aborted,

        [EnumMember(Value = "UPLOAD_EXPIRED")]
        Expired
    }
}
