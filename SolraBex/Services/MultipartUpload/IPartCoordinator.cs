/*
 * Manages the stored part records of a multipart upload, addressed by node id and upload id. It
 * creates parts from a total size and part size, saves, lists, updates and deletes them, and opens
 * the content stream for one part. GetParts can filter by TransferStatus.
 */
using System.Collections.Generic;
using System.IO;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Serilog;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    public interface IPartCoordinator
    {
        IList<MultipartUploadRecord> CreateParts(string nodeId, string uploadId, long totalSize, long partSize);
        MultipartUploadRecord CreateAndSavePart(string nodeId, string uploadId, int partId, long totalSize, long partSize);
        IEnumerable<MultipartUploadRecord> GetParts(string nodeId, string uploadId, TransferStatus? status = null);
        bool UpdateParts(IEnumerable<MultipartUploadRecord> multipartUploadRecords);
        bool DeleteParts(IEnumerable<MultipartUploadRecord> multipartUploadRecords);
        /// <summary>
        /// Unlike the bool results of UpdateParts and DeleteParts, DeleteAllParts returns a
        /// nullable int.
        /// </summary>
        int? DeleteAllParts(string nodeId, string uploadId);

        /// <summary>
        /// Returns a Stream, which is IDisposable, so the caller should dispose it once the part
        /// has been read.
        /// </summary>
        System.IO.Stream ContentStreamForPart(UploadRecord uploadRecord, MultipartUploadRecord multipartUploadRecord);
    }
}
