/*
 * Defines the exceptions the cloud drive services raise for upload, resume, multipart, path-access
 * and photo-library conditions, plus two small value holders for downloads. Most exceptions carry
 * no data, while several carry the path or Node involved so a handler can act without parsing
 * text. DownloadInfo pairs a destination file with its MD5 and CRC32 strings, and DownloadResult
 * reports either a success holding temporary and destination files or the shared Failure instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public class StreamNotReadableException: Exception
    {
        public StreamNotReadableException(string message): base(message)
        {
        }

        public StreamNotReadableException(string message, Exception innerException): base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor through which the runtime rebuilds the exception from
        /// SerializationInfo; being protected, only deserialization and subclasses reach it.
        /// </summary>
        protected StreamNotReadableException(SerializationInfo info, StreamingContext context): base(info, context)
        {
        }
    }

    [ExcludeFromCodeCoverage]
    public class RootDirectoryUploadException : Exception
    {
    }

    [ExcludeFromCodeCoverage]
    public class AvailableNodeInTrashException : Exception
    {
        public AvailableNodeInTrashException(Node node, Node parentNode)
        {
            Node = node;
            ParentNode = parentNode;
        }

        public Node Node { get; set; }
        public Node ParentNode { get; set; }

        /// <summary>
        /// Computed on every read from the current Node and ParentNode, so since both are settable
        /// the text follows later changes; each node is formatted by its own ToString.
        /// </summary>
        public override string Message => $"Available node {Node} under trashed parent {ParentNode}";
    }

    [ExcludeFromCodeCoverage]
    public class RequestTimeoutException : Exception
    {
    }

    [ExcludeFromCodeCoverage]
    public class Md5RequiredException: Exception
    {
        public Md5RequiredException()
        {
        }

        public Md5RequiredException(string message): base(message)
        {
        }
    }

    [ExcludeFromCodeCoverage]
    public class ResumableFileNeedsCompletionException: Exception
    {
        /// <summary>
        /// The node whose resumable upload still needs completing, exposed to whoever catches the
        /// exception.
        /// </summary>
        public Node Node { get; set; }
        public ResumableFileNeedsCompletionException(Node node)
        {
            Node = node;
        }
    }

    [ExcludeFromCodeCoverage]
    public class ResumableFileRetryLaterException: Exception
    {
    }

    [ExcludeFromCodeCoverage]
    public class ResumableFileCompletingException: Exception
    {
    }

    [ExcludeFromCodeCoverage]
    public class ResumableFileFailedException: Exception
    {
        public ResumableFileFailedException(string message): base(message)
        {
        }
        public ResumableFileFailedException()
        {
        }
    }

    [ExcludeFromCodeCoverage]
    public class ResumableFileFailedForUnknownReasonException: Exception
    {
        /// <summary>
        /// The message is fixed; the HTTP response exception whose resume state was not recognised
        /// is kept as the inner exception.
        /// </summary>
        public ResumableFileFailedForUnknownReasonException(AmazonHttpResponseException innerException): base("failed to resume upload for because of unknown resume state", innerException)
        {
        }
    }

    [ExcludeFromCodeCoverage]
    public class FileOrFolderNotFoundAndTypeUnknownException: Exception
    {
        public FileOrFolderNotFoundAndTypeUnknownException(string path)
        {
            // With no message given, base Exception supplies its default text, so Path alone
            // identifies what was not found.
            Path = path;
        }
        public FileOrFolderNotFoundAndTypeUnknownException(string path, string message): base(message)
        {
            Path = path;
        }
        public string Path { get; }
    }

    [ExcludeFromCodeCoverage]
    public class FileOrFolderAccessException: Exception
    {
        public FileOrFolderAccessException(string path, string message, Exception innerException): base(message, innerException)
        {
            Path = path;
        }
        public string Path { get; }
    }

    [ExcludeFromCodeCoverage]
    public class PhotoLibraryEnumerationInProgressException: Exception
    {
        /// <summary>
        /// Both paths are kept so a handler can compare the requested path with the one already
        /// being enumerated.
        /// </summary>
        public PhotoLibraryEnumerationInProgressException(string requestedPath, string currentEnumerationPath)
        {
            RequestedPath = requestedPath;
            CurrentEnumerationPath = currentEnumerationPath;
        }

        public PhotoLibraryEnumerationInProgressException(string message, string requestedPath, string currentEnumerationPath) : base(message)
        {
            RequestedPath = requestedPath;
            CurrentEnumerationPath = currentEnumerationPath;
        }

        public string RequestedPath { get; }
        public string CurrentEnumerationPath { get; }
    }

    [ExcludeFromCodeCoverage]
    public class PhotoLibraryNeedsPermissionException: Exception
    {
        public PhotoLibraryNeedsPermissionException(string path)
        {
            // The single path given is stored as CurrentEnumerationPath; this exception has no
            // separate requested path.
            CurrentEnumerationPath = path;
        }

        public string CurrentEnumerationPath { get; }
    }

    [ExcludeFromCodeCoverage]
    public class MultipartUploadPartFailedException : Exception
    {
    }

    [ExcludeFromCodeCoverage]
    public class MultipartUploadFailedException : Exception
    {
        public MultipartUploadFailedException(string message): base(message)
        {
        }
    }

    [ExcludeFromCodeCoverage]
    public class MultipartUploadAlreadyCompletedException : Exception
    {
    }

    [ExcludeFromCodeCoverage]
    public class MultipartUploadCompletionInProgressException : Exception
    {
    }

    public class DownloadInfo
    {
        /// <summary>
        /// Md5 and Crc32 are stored as passed, with no format or null check.
        /// </summary>
        public DownloadInfo(FileInfo destinationFile, string md5, string crc32)
        {
            DestinationFile = destinationFile;
            Md5 = md5;
            Crc32 = crc32;
        }

        public FileInfo DestinationFile { get; }
        public string Md5 { get; }
        public string Crc32 { get; }
    }

    public class DownloadResult
    {
        /// <summary>
        /// Private, so a result with Success false and both file infos null can only be built here,
        /// for Failure.
        /// </summary>
        private DownloadResult()
        { }

        public DownloadResult(FileInfo tempFileInfo, FileInfo fileInfo)
        {
            // Success is true only through this constructor, though either file info may still be
            // null if passed so.
            Success = true;
            TemporaryInfo = tempFileInfo;
            DestinationInfo = fileInfo;
        }

        public bool Success { get; }

        [CanBeNull]
        public FileInfo TemporaryInfo { get; }

        [CanBeNull]
        public FileInfo DestinationInfo { get; }

        /// <summary>
        /// One shared instance returned on every read, so a failure can be recognised by reference
        /// equality with Failure.
        /// </summary>
        public static DownloadResult Failure { get; } = new DownloadResult();
    }
}
