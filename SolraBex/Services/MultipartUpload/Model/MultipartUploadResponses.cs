/*
 * Models the JSON bodies of the multipart upload calls; each reply type adds its own fields to the
 * shared errorCode and message pair, which Newtonsoft.Json fills by the JsonProperty names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Base of the multipart upload replies; a failed reply carries errorCode and message.
    /// </summary>
    public class MultipartUploadResponse
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Reply to starting an upload; MultipartUploader stores NodeId and UploadId on the upload
    /// record and splits the file by PartSize.
    /// </summary>
    public class InitiateMultipartUploadResponse : MultipartUploadResponse
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("uploadId")]
        public string UploadId { get; set; }

        /// <summary>Size of every part but the last, in bytes.</summary>
        [JsonProperty("partSize")]
        public long PartSize { get; set; }

        /// <summary>
        /// Stays null when the reply has no expiration.
        /// </summary>
        [JsonProperty("expiration")]
        public DateTimeOffset? Expiration { get; set; }
    }

    /// <summary>
    /// Reply for one sent part, also used for the entries of a progress reply's parts list.
    /// </summary>
    public class UploadPartResponse : MultipartUploadResponse
    {
        [JsonProperty("partNumber")]
        public int PartNumber { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }

    public class CompleteMultipartUploadResponse : MultipartUploadResponse
    {
        [JsonProperty("nodeId")]
        public string NodeId { get; set; }

        [JsonProperty("uploadId")]
        public string UploadId { get; set; }

        /// <summary>A <see cref="MultipartUploadStatus"/> value name.</summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class AbortMultipartUploadResponse : MultipartUploadResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class GetMultipartUploadProgressResponse : MultipartUploadResponse
    {
        /// <summary>A <see cref="MultipartUploadStatus"/> value name, e.g. UPLOAD_COMPLETING.</summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("uploadErrorDetails")]
        public UploadErrorDetails UploadErrorDetails { get; set; }

        /// <summary>
        /// Null when the reply has no parts field, so readers must check before iterating.
        /// </summary>
        [JsonProperty("parts")]
        public List<UploadPartResponse> Parts { get; set; }
    }

    /// <summary>
    /// Holds only the error code of a failed upload; other fields of the service's object are
    /// dropped on reading.
    /// </summary>
    public class UploadErrorDetails
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }
}
