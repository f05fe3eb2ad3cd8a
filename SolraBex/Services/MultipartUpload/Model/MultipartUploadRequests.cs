using System.Collections.Specialized;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// One part of a multipart upload; the node and part number go into the path.
    /// </summary>
    public class UploadPartRequest
    {
        [QueryParameter("uploadId")]
        public string UploadId { get; set; }

        [QueryParameter("partSize")]
        public long PartSize { get; set; }

        public string NodeId { get; set; }

        public int PartNumber { get; set; }

        public NameValueCollection Headers { get; set; }

        public AmazonStreamContent Content { get; set; }
    }

    /// <summary>
    /// Addresses one multipart upload of a node; base of the complete, progress and abort requests.
    /// </summary>
    public class MultipartUploadRequest
    {
        public MultipartUploadRequest(string nodeId, string uploadId)
        {
            NodeId = nodeId;
            UploadId = uploadId;
        }

        [QueryParameter("uploadId")]
        public string UploadId { get; set; }

        public string NodeId { get; set; }

        public NameValueCollection Headers { get; set; }
    }

    public class CompleteMultipartUploadRequest : MultipartUploadRequest
    {
        public CompleteMultipartUploadRequest(string nodeId, string uploadId) : base(nodeId, uploadId)
        {
        }
    }

    public class GetMultipartUploadProgressRequest : MultipartUploadRequest
    {
        public GetMultipartUploadProgressRequest(string nodeId, string uploadId) : base(nodeId, uploadId)
        {
        }
    }

    public class AbortMultipartUploadRequest : MultipartUploadRequest
    {
        public AbortMultipartUploadRequest(string nodeId, string uploadId) : base(nodeId, uploadId)
        {
        }
    }
}
