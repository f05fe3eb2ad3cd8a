using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  /// <summary>
  /// Stores the per-part state of a multipart upload, keyed by nodeId, uploadId and partId.
  /// </summary>
  public interface IMultipartDatabase
  {
    /// <summary>
    /// Null is returned on a storage error, which is distinct from an empty collection.
    /// </summary>
    [CanBeNull]
    IReadOnlyCollection<MultipartUploadRecord> GetAllParts(string nodeId, string uploadId, TransferStatus? status = null);

    [CanBeNull]
    MultipartUploadRecord GetSpecificPart(string nodeId, string uploadId, int partId);

    /// <summary>
    /// Adds a multipart part to the database
    /// </summary>
    /// return true if success, else false, null is if an error occurred while attempting the save.
    [CanBeNull]
    bool? SaveMultipartUploadRecord(MultipartUploadRecord record);

    /// <summary>
    /// Deletes a multipart part from the database
    /// </summary>
    /// return true if success, else false, null is if an error occurred while attempting the delete.
    [CanBeNull]
    bool? DeleteMultipartUploadRecord(MultipartUploadRecord record);

    /// <summary>
    /// Deletes all parts associated with a particular node id from the database
    /// </summary>
    [CanBeNull]
    int? DeleteAllParts(string nodeId, string uploadId);

    /// <summary>
    /// Deletes multipart parts that are not associated with any sort of transfer record.
    /// </summary>
    /// <returns>Returns null if an error occurs. Otherwise it returns the number of effected parts</returns>
    int? DeleteObsoleteParts();
  }
}
