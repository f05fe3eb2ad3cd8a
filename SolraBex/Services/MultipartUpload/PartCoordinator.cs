using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using NullGuard;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    /// <summary>
    /// Keeps one database record per numbered part of an upload, keyed by node ID and upload ID,
    /// and turns a record back into a readable slice of the local file.
    /// </summary>
    public class PartCoordinator : IPartCoordinator
    {
        private readonly IMultipartDatabase _multipartDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly IClock _clock;

        public PartCoordinator(IMultipartDatabase multipartDatabase,
                               IFileSystem fileSystem,
                               IClock clock)
        {
            if (multipartDatabase == null) throw new ArgumentNullException("multipartDatabase", "[NullGuard] multipartDatabase is null.");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            if (clock == null) throw new ArgumentNullException("clock", "[NullGuard] clock is null.");

            _multipartDatabase = multipartDatabase;
            _fileSystem = fileSystem;
            _clock = clock;
        }

        /// <summary>
        ///     This should be called when we've just initiated a multipart upload. The purpose is to create all the
        ///     database records for each part.
        /// </summary>
        /// <param name="nodeId">node ID on Drive</param>
        /// <param name="uploadId">upload ID on Drive</param>
        /// <param name="totalSize">total size of the multipart file upload</param>
        /// <param name="partSize">maximum size of each individual part/chunk</param>
        [return: AllowNull]
        public IList<MultipartUploadRecord> CreateParts(string nodeId, string uploadId, long totalSize, long partSize)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (uploadId == null) throw new ArgumentNullException("uploadId", "[NullGuard] uploadId is null.");

            // Ceiling division, so a short last part still counts: totalSize 10 and partSize 4
            // give (10 + 3) / 4 = 3 parts. A totalSize of 0 gives no parts and an empty list.
            // partSize must be positive, or the division throws.
            var numberOfParts = (int)((totalSize + partSize - 1) / partSize);
            var parts = new List<MultipartUploadRecord>(numberOfParts);
            // Part IDs start at 1, not 0, and CreateAndSavePart uses that numbering to work out
            // each offset.
            for (var partId = 1; partId <= numberOfParts; partId++)
            {
                var multipartUploadRecord = CreateAndSavePart(nodeId, uploadId, partId, totalSize, partSize);
                // A failed save stops the loop and removes every record already stored for this
                // node and upload, so a caller never gets a partial set back; the return is null,
                // not an empty list.
                if (multipartUploadRecord == null)
                {
                    DeleteAllParts(nodeId, uploadId);
                    return null;
                }

                parts.Add(multipartUploadRecord);
            }

            return parts;
        }

        /// <summary>
        ///     A convenience method to calculate the offset and size of an individual part and save it in the database.
        /// </summary>
        /// <param name="nodeId">node ID on Drive</param>
        /// <param name="uploadId">upload ID on Drive</param>
        /// <param name="partId">the part ID (1..n) to calculate</param>
        /// <param name="totalSize">total size of the multipart file upload</param>
        /// <param name="partSize">maximum size of each individual part/chunk</param>
        [return: AllowNull]
        public MultipartUploadRecord CreateAndSavePart(string nodeId, string uploadId, int partId, long totalSize, long partSize)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            if (uploadId == null) throw new ArgumentNullException(nameof(uploadId), "[NullGuard] uploadId is null.");

            // Offset counts from part 1, so with partSize 4, part 1 starts at 0 and part 3 starts
            // at 8.
            var offset = (partId - 1) * partSize;
            // Bytes left in the file from this offset; for the last part this is smaller than
            // partSize.
            var partRemainder = totalSize - offset;
            var record = new MultipartUploadRecord
            {
                PartId = partId,
                NodeId = nodeId,
                UploadId = uploadId,
                Size = Math.Min(partSize, partRemainder),
                Offset = offset,
                Md5 = null,
                Status = TransferStatus.Waiting,
                CreatedDate = _clock.Now,
                ModifiedDate = _clock.Now
            };

            // Comparing with != true also treats a null result from the database as a failure.
            return _multipartDatabase.SaveMultipartUploadRecord(record) != true ? null : record;
        }

        /// <summary>
        ///     A convenience method to query all part records.
        /// </summary>
        /// <param name="nodeId">node ID from Drive</param>
        /// <param name="uploadId">upload ID from Drive</param>
        public IEnumerable<MultipartUploadRecord> GetParts(string nodeId, string uploadId, TransferStatus? status = default(TransferStatus?))
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (uploadId == null) throw new ArgumentNullException("uploadId", "[NullGuard] uploadId is null.");

            return _multipartDatabase.GetAllParts(nodeId, uploadId, status) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.MultipartUploadRecord> Amazon.CloudDrive.Services.MultipartUpload.PartCoordinator::GetParts(System.String,System.String,System.Nullable`1<Amazon.CloudDrive.Database.TransferStatus>)' is null.");
        }

        /// <summary>
        ///     A convenience method to update a list of part records.
        /// </summary>
        public bool UpdateParts(IEnumerable<MultipartUploadRecord> multipartUploadRecords)
        {
            if (multipartUploadRecords is null)
            {
                throw new ArgumentNullException("multipartUploadRecords", "[NullGuard] multipartUploadRecords is null.");
            }

            // The query is lazy, so no record is saved until All runs below.
            var success = from b in multipartUploadRecords.Select(_multipartDatabase.SaveMultipartUploadRecord) select b == true;
            // All stops at the first false, so records after a failed save are never written. An
            // empty sequence returns true.
            return success.All(b => b);
        }

        /// <summary>
        ///     A convenience method to delete a list of part records.
        /// </summary>
        /// <remarks>
        ///     The reason we want to delete individual records (as opposed to a convenient <see cref="DeleteAllParts"/> method)
        ///     is we want to remove these records once we're done with them so they don't clog up our database.
        /// </remarks>
        public bool DeleteParts(IEnumerable<MultipartUploadRecord> multipartUploadRecords)
        {
            if (multipartUploadRecords is null)
            {
                throw new ArgumentNullException("multipartUploadRecords", "[NullGuard] multipartUploadRecords is null.");
            }

            // Lazy like UpdateParts: nothing is deleted until All enumerates it.
            var success = from b in multipartUploadRecords.Select(_multipartDatabase.DeleteMultipartUploadRecord) select b == true;
            // Stops at the first failed delete, leaving later records in place; an empty sequence
            // returns true.
            return success.All(b => b);
        }

        /// <summary>
        ///     A convenience method to delete all part records
        /// </summary>
        /// <remarks>
        ///     This is useful if we're aborting an upload and wish to delete all records
        /// </remarks>
        public int? DeleteAllParts(string nodeId, string uploadId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (uploadId == null) throw new ArgumentNullException("uploadId", "[NullGuard] uploadId is null.");

            // Passes on the database's nullable count unchanged.
            return _multipartDatabase.DeleteAllParts(nodeId, uploadId);
        }

        public Stream ContentStreamForPart(UploadRecord uploadRecord, MultipartUploadRecord multipartUploadRecord)
        {
            if (uploadRecord == null) throw new ArgumentNullException("uploadRecord", "[NullGuard] uploadRecord is null.");
            if (multipartUploadRecord == null) throw new ArgumentNullException("multipartUploadRecord", "[NullGuard] multipartUploadRecord is null.");

            var path = uploadRecord.Path;
            var s = _fileSystem.UploadStream(path);
            var offset = multipartUploadRecord.Offset;
            var size = multipartUploadRecord.Size;
            // Limits the file stream to this part's offset and size; the true argument hands the
            // underlying stream to the segment, so disposing the returned stream should close the
            // file as well.
            var seg = new SegmentStream(s, true, offset, size);
            return seg ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IO.Stream Amazon.CloudDrive.Services.MultipartUpload.PartCoordinator::ContentStreamForPart(Amazon.CloudDrive.Database.ManualUpload.UploadRecord,Amazon.CloudDrive.Database.ManualUpload.MultipartUploadRecord)' is null.");
        }
    }
}
