/*
 * Defines the options for suppressing server-side work on an upload, and the error-code strings an
 * upload service response may carry. SuppressFileUpload is not marked Flags, so All is its own
 * value rather than a combination of the other three, and callers pass a single value. The
 * uploader interfaces take it as a nullable argument, and ICloudDriveStorageService.UploadFile
 * defaults it to null. UploadServiceErrorCode holds only string constants, so codes are compared
 * as strings.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Supress a file upload
    /// </summary>
    public enum SuppressFileUpload
    {
        /// <summary>
        /// Suppress deduplication
        /// </summary>
        Deduplication,
        /// <summary>
        /// Suppress processing
        /// </summary>
        Processing,
        /// <summary>
        /// Suppress transcoding (HLS) and decoding (Mp4-Mp3)
        /// </summary>
        Transcoding,
        /// <summary>
        /// Supress all operations for suppression
        /// </summary>
        All
    }

    /// <summary>
    /// Every constant's value matches its member name except UnauthorizedAccess. Several codes here
    /// also appear in NodeErrorCode in upper-case underscore form, for example InsufficientStorage
    /// against INSUFFICIENT_STORAGE and NodeNotFound against NODE_NOT_FOUND. A string from one
    /// class therefore never matches the same-named constant in the other.
    /// </summary>
    public static class UploadServiceErrorCode
    {
        public const string InvalidFileSize = "InvalidFileSize";
        public const string MissingContentName = "MissingContentName";
        public const string MissingFileContent = "MissingFileContent";
        public const string MissingFileSize = "MissingFileSize";
        /// <summary>
        /// Missing MD5 header in the PUT content upload operation
        /// </summary>
        public const string MissingFileMd5 = "MissingFileMd5";
        public const string InvalidParent = "InvalidParent";
        public const string ParentNodeIdNotFound = "ParentNodeIdNotFound";
        public const string ParentNodeInTrash = "ParentNodeInTrash";
        public const string FileSizeLargerThanExpected = "FileSizeLargerThanExpected";
        public const string FileSizeSmallerThanExpected = "FileSizeSmallerThanExpected";
        public const string FileSizeTooLarge = "FileSizeTooLarge";
        public const string InvalidDateTimeFormat = "InvalidDateTimeFormat";
        /// <summary>
        /// MD5 check failed on server calculated hash versus the client provided one.
        /// </summary>
        public const string Md5MismatchError = "Md5MismatchError";
        /// <summary>
        /// The constants from MissingUploadId through CompleteUploadWithMissingPartsError are named
        /// for multipart uploads: upload ids, part hashes, part numbers and sizes, and whether an
        /// upload has completed, been aborted, expired or is still completing.
        /// </summary>
        public const string MissingUploadId = "MissingUploadId";
        public const string MissingPartMd5 = "MissingPartMd5";
        public const string MissingPartSize = "MissingPartSize";
        public const string FileSizeTooSmall = "FileSizeTooSmall";
        public const string InvalidContentMd5Error = "InvalidContentMd5Error";
        public const string DateTimeNotInUTC = "DateTimeNotInUTC";
        public const string UnsupportedNodeKind = "UnsupportedNodeKind";
        public const string InvalidNodeKind = "InvalidNodeKind";
        public const string InvalidNodeStateForUpdate = "InvalidNodeStateForUpdate";
        public const string InvalidPartNumber = "InvalidPartNumber";
        public const string InvalidPartSize = "InvalidPartSize";
        public const string PartSizeSmallerThanExpected = "PartSizeSmallerThanExpected";
        public const string PartSizeLargerThanExpected = "PartSizeLargerThanExpected";
        public const string MultipartUploadAlreadyCompleted = "MultipartUploadAlreadyCompleted";
        public const string MultipartUploadAlreadyAborted = "MultipartUploadAlreadyAborted";
        public const string MultipartUploadExpired = "MultipartUploadExpired";
        public const string MultipartUploadCompletionInProgress = "MultipartUploadCompletionInProgress";
        public const string CompleteUploadWithMissingPartsError = "CompleteUploadWithMissingPartsError";
        /// <summary>
        /// The value is spelled differently from the member name, so a code must be compared
        /// against this constant and not rebuilt from the member name.
        /// </summary>
        public const string UnauthorizedAccess = "UnauthourizedAccess";
        public const string AuthenticationError = "AuthenticationError";
        public const string ForbiddenAccess = "ForbiddenAccess";
        public const string InsufficientStorage = "InsufficientStorage";
        public const string NoActiveSubscriptionFound = "NoActiveSubscriptionFound";
        public const string NodeNotFound = "NodeNotFound";
        public const string MultipartUploadNotFound = "MultipartUploadNotFound";
        public const string DuplicatesConflictError = "DuplicatesConflictError";
        public const string NameAlreadyExists = "NameAlreadyExists";
        public const string PreconditionFailed = "PreconditionFailed";
        public const string UnclassifiedClientError = "UnclassifiedClientError";
        public const string TooManyRequests = "TooManyRequests";
    }
}
