/*
 * Classifies transfer failures into one TransferError code and maps that code onto a sync status,
 * a transfer status, a retry reason and a retriable flag. Most exception-based entry points go
 * through ToTransferError(Exception), which calls InternalToTransferError to classify by exception
 * type, by Cocoa error code, by a numeric system error code, or by delegating to the HTTP response
 * classifier, and then logs the result. Responses are classified in a fixed order: the ErrorType
 * string, then a permission prefix, then a web-exception status name, and last the HTTP status
 * code. Cases that match nothing write a crash log and yield Unknown. Helpers for unwrapping
 * AggregateException and testing exception categories sit alongside.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using static Amazon.CloudDrive.App;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Crash = Amazon.CloudDrive.HealthMetrics.Crash;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using System.Net;
using JetBrains.Annotations;
using SQLite;
using Serilog.Events;
using System.Diagnostics;
using static Amazon.CloudDrive.Constants;

namespace System
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Not a named member of HttpStatusCode, so it is cast here to serve as a case label in
        /// ToTransferError(IBaseHttpResponse), where it is grouped with the statuses that become
        /// NetworkError.
        /// </summary>
        private const HttpStatusCode MethodFailure = (HttpStatusCode)709;

        /// <summary>
        /// A null exception classifies as None and therefore gives Waiting; the call through
        /// ToTransferError also writes a log entry for every exception passed in.
        /// </summary>
        public static SyncStatus ToSyncStatus(
            [CanBeNull]           this Exception e)
        {
            var errorCode = e.ToTransferError();

            return errorCode.ToSyncStatus();
        }

        /// <summary>
        /// Only the listed codes are terminal and give Errored. Every other code, including
        /// NetworkError, IO and Unknown, falls through to Waiting so the item stays queued; a new
        /// TransferError member defaults to Waiting unless it is added to this list.
        /// </summary>
        public static SyncStatus ToSyncStatus(
            this TransferError errorCode)
        {
            switch (errorCode)
            {
                case TransferError.None: return SyncStatus.Waiting;
                case TransferError.NeedsCompletion: return SyncStatus.Completing;
                case TransferError.Fatal:
                case TransferError.PathTooLong:
                case TransferError.UnauthorizedAccess:
                case TransferError.InvalidCharacters:
                case TransferError.PathCollision:
                case TransferError.TemporaryFileAccess:
                case TransferError.CloudDriveOverQuota:
                case TransferError.CloudDriveFileSizeLimitExceeded:
                case TransferError.InsufficientPermissionsForMove:
                case TransferError.InsufficientPermissionsForUpdateMetadata:
                case TransferError.InsufficientPermissionsForTrashRestore:
                case TransferError.InsufficientPermissionsForPurge:
                case TransferError.InsufficientPermissionsForDownload:
                case TransferError.InsufficientPermissionsForShare:
                case TransferError.InsufficientPermissionsForAddChild:
                case TransferError.InsufficientPermissionsForUpdateContent:
                case TransferError.InsufficientPermissionsUnknown:
                case TransferError.NodeNotFound:
                    return SyncStatus.Errored;
            }

            return SyncStatus.Waiting;
        }

        /// <summary>
        /// Same path as ToSyncStatus: classify and log through ToTransferError, then map the code.
        /// </summary>
        public static TransferStatus ToTransferStatus(
            [CanBeNull]           this Exception e)
        {
            var errorCode = e.ToTransferError();

            return errorCode.ToTransferStatus();
        }

        /// <summary>
        /// The order of checks matters. None and NeedsCompletion are handled first, then any
        /// retriable code becomes Retrying, and only non-retriable codes reach the multipart cases.
        /// For example, NetworkError gives Retrying, MultipartUploadAlreadyCompleted gives
        /// Completed (an upload that already finished counts as done), and PathTooLong gives
        /// Errored.
        /// </summary>
        public static TransferStatus ToTransferStatus(
            this TransferError errorCode)
        {
            switch (errorCode)
            {
                case TransferError.None: return TransferStatus.Waiting;
                case TransferError.NeedsCompletion: return TransferStatus.Completing;
            }

            if (errorCode.IsRetriableTransferError())
            {
                return TransferStatus.Retrying;
            }

            switch (errorCode)
            {
                case TransferError.MultipartUploadCompletionInProgress: return TransferStatus.MultipartUploadCompleting;
                case TransferError.MultipartUploadAlreadyCompleted: return TransferStatus.Completed;
            }

            return TransferStatus.Errored;
        }

        /// <summary>
        /// Maps an error type string returned by the service to a TransferError. Both the upper
        /// snake case and the Pascal case spellings are listed, and matching is exact and
        /// case-sensitive. Strings beginning with INSUFFICIENT_PERMISSION_ are not listed, so they
        /// return false here and are handled by the permission check in
        /// ToTransferError(IBaseHttpResponse).
        /// </summary>
        public static bool TryParseErrorType(
            [CanBeNull] string errorType,
                        out TransferError error)
        {
            // The out parameter must be assigned on every path, so a false result always leaves
            // error as None.
            error = TransferError.None;

            if (errorType == null)
            {
                return false;
            }

            switch (errorType)
            {
                // These three strings are all classed as NetworkError, which
                // IsRetriableTransferError treats as retriable.
                case "ID_ALREADY_EXISTS":
                case "NETWORK_TIMEOUT":
                case "MAX_RETRIES_EXCEEDED":
                {
                    error = TransferError.NetworkError;
                    break;
                }
                case "PARENT_NODE_ID_NOT_FOUND":
                case "PARENT_NODE_IN_TRASH":
                case "InvalidParent":
                case "ParentNodeIdNotFound":
                case "ParentNodeInTrash":
                {
                    error = TransferError.ParentNodeUnavailable;
                    break;
                }
                case "MD5_DUPLICATE":
                case "DuplicatesConflictError":
                {
                    error = TransferError.CloudDriveNodeConflict;
                    break;
                }
                case "NAME_ALREADY_EXISTS":
                case "NameAlreadyExists":
                {
                    error = TransferError.FileConflict;
                    break;
                }
                case "InvalidFileSize":
                case "MissingFileContent":
                case "MissingFileSize":
                case "MissingFileMd5":
                case "InvalidContentMd5Error":
                case "DateTimeNotInUTC":
                {
                    error = TransferError.MissingFileData;
                    break;
                }
                // Size and MD5 mismatches are classed as FileInUse, which is retriable.
                case "FileSizeSmallerThanExpected":
                case "FileSizeLargerThanExpected":
                case "Md5MismatchError":
                {
                    error = TransferError.FileInUse;
                    break;
                }
                // ForbiddenAccess is grouped with the quota strings, so it becomes
                // CloudDriveOverQuota, which ToSyncStatus treats as terminal.
                case "NO_ACTIVE_SUBSCRIPTION_FOUND":
                case "INSUFFICIENT_STORAGE":
                case "ForbiddenAccess":
                case "NoActiveSubscriptionFound":
                case "InsufficientStorage":
                {
                    error = TransferError.CloudDriveOverQuota;
                    break;
                }
                case "FileSizeTooSmall":
                case "FileSizeTooLarge":
                {
                    error = TransferError.MultipartUploadFileSizeLimitExceeded;
                    break;
                }
                case "UnsupportedNodeKind":
                case "InvalidNodeKind":
                {
                    error = TransferError.InvalidNodeKind;
                    break;
                }
                case "InvalidNodeStateForUpdate":
                {
                    error = TransferError.InvalidNodeStateForUpdate;
                    break;
                }
                case "AuthenticationError":
                {
                    error = TransferError.AuthenticationError;
                    break;
                }
                case "NodeNotFound":
                {
                    error = TransferError.NodeNotFound;
                    break;
                }
                case "PreconditionFailed":
                {
                    error = TransferError.PreconditionFailed;
                    break;
                }
                case "TooManyRequests":
                {
                    error = TransferError.TooManyRequests;
                    break;
                }
                case "MultipartUploadNotFound":
                {
                    error = TransferError.MultipartUploadNotFound;
                    break;
                }
                case "MissingUploadId":
                case "MissingPartMd5":
                case "MissingPartSize":
                case "InvalidPartNumber":
                case "InvalidPartSize":
                case "PartSizeSmallerThanExpected":
                case "PartSizeLargerThanExpected":
                {
                    error = TransferError.MultipartUploadInvalidRequest;
                    break;
                }
                case "CompleteUploadWithMissingPartsError":
                {
                    error = TransferError.MultipartUploadCompletionMissingParts;
                    break;
                }
                case "MultipartUploadAlreadyCompleted":
                {
                    error = TransferError.MultipartUploadAlreadyCompleted;
                    break;
                }
                case "MultipartUploadAlreadyAborted":
                {
                    error = TransferError.MultipartUploadAlreadyAborted;
                    break;
                }
                case "MultipartUploadExpired":
                {
                    error = TransferError.MultipartUploadExpired;
                    break;
                }
                case "MultipartUploadCompletionInProgress":
                {
                    error = TransferError.MultipartUploadCompletionInProgress;
                    break;
                }
                // An unrecognized string returns false with error still None, and the caller moves
                // on to its next check.
                default: return false;
            }

            return true;
        }

        /// <summary>
        /// Classification order: a recognized ErrorType string wins, then a permission-prefixed
        /// ErrorType, then an ErrorType naming a connection-level WebExceptionStatus, and only then
        /// the status code. For example, ErrorType "INSUFFICIENT_PERMISSION_FOR_MOVE" gives
        /// InsufficientPermissionsForMove, ErrorType "ConnectFailure" gives NetworkError, and a
        /// null ErrorType with status 404 gives NodeNotFound.
        /// </summary>
        public static TransferError ToTransferError(
            this IBaseHttpResponse response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));

            // Expresses the precondition that successful responses are not classified; a 200
            // reaching the switch below would fall into the default branch.
            Assume.AreNotEqual(
                response.StatusCode,
                HttpStatusCode.OK,
                nameof(response.StatusCode),
                $"StatusCode should not be '{HttpStatusCode.OK}'",
                nameof(ToTransferError));

            if (TryParseErrorType(
                response.ErrorType,
                out var error))
            {
                return error;
            }

            if (response.IsResponseErrorTypePermissionError())
            {
                return response.GetTransferErrorForPermissionErrorType();
            }

            if (response.IsResponseErrorTypeWebException())
            {
                return TransferError.NetworkError;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                {
                    // A bad request is recorded in the crash log, but it is still returned as
                    // BadRequest, which IsRetriableTransferError counts as retriable.
                    WriteCrashLog(response);

                    return TransferError.BadRequest;
                }

                // A bare 403 without a recognized ErrorType is Fatal, which is terminal for sync
                // status and logged at Error level.
                case HttpStatusCode.Forbidden:
                {
                    return TransferError.Fatal;
                }

                case HttpStatusCode.NotFound:
                {
                    return TransferError.NodeNotFound;
                }

                // These statuses are all treated as NetworkError, so the transfer is retried
                // rather than failed.
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Conflict:
                case HttpStatusCode.ServiceUnavailable:
                case MethodFailure:
                {
                    return TransferError.NetworkError;
                }

                // Any other status is unexpected. It is logged as fatal, written to the crash log,
                // breaks into an attached debugger, and becomes Unknown, which is still retriable.
                default:
                {
                    Logger.Fatal(
                        $"Cloud Drive Services returned an invalid status code {(int)response.StatusCode} {response.StatusCode}");

                    WriteCrashLog(response);

                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }

                    return TransferError.Unknown;
                }
            }
        }

        /// <summary>
        /// Four exception types map directly to a reason, whatever errorCode holds. Testing for
        /// OperationCanceledException also catches TaskCanceledException, which derives from it.
        /// For any other exception, the supplied errorCode is used if present; otherwise one is
        /// computed. A null e matches none of the type tests, classifies as None, and gives
        /// RetryReason.None.
        /// </summary>
        public static RetryReason ToRetryReason(
            [CanBeNull] this Exception e,
            [CanBeNull] TransferError? errorCode = default)
        {
            if (e is OperationCanceledException)
            {
                return RetryReason.PreviouslyPaused;
            }
            else if (e is RequestTimeoutException)
            {
                return RetryReason.RequestTimeOut;
            }
            else if (e is PendingNodeRetryLaterException)
            {
                return RetryReason.PendingNodeCompleting;
            }
            else if (e is FallbackToCreateDeleteException)
            {
                return RetryReason.FallbackToCreateDelete;
            }
            else if (errorCode == null)
            {
                // The code is computed only when the caller supplied none, which guarantees that
                // errorCode.Value below has a value.
                errorCode = e.ToTransferError();
            }

            return errorCode.Value.ToRetryReason();
        }

        /// <summary>
        /// Five codes have specific reasons; every other code, including Unknown and IO, collapses
        /// to the generic Error reason.
        /// </summary>
        public static RetryReason ToRetryReason(
            this TransferError errorCode)
        {
            switch (errorCode)
            {
                case TransferError.None: return RetryReason.None;
                case TransferError.NetworkError: return RetryReason.NetworkError;
                case TransferError.NoResumeState: return RetryReason.NoResumeState;
                case TransferError.NeedsCompletion: return RetryReason.ResumableCompleting;
                case TransferError.ParentNodeUnavailable: return RetryReason.TryRecreateUnavailableDestination;
            }

            return RetryReason.Error;
        }

        /// <summary>
        /// Treats ErrorType as the name of a WebExceptionStatus member. Only the listed
        /// connection-level failures count. Any other member, such as Timeout, returns false, as do
        /// strings that do not parse.
        /// </summary>
        private static bool IsResponseErrorTypeWebException(this IBaseHttpResponse response)
        {
            if (response.ErrorType == null)
            {
                return false;
            }
            else if (Enum.TryParse(response.ErrorType, out WebExceptionStatus status))
            {
                switch (status)
                {
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.ConnectionClosed:
                    case WebExceptionStatus.KeepAliveFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.PipelineFailure:
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                    case WebExceptionStatus.ReceiveFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.TrustFailure:
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A null ErrorType is not a permission error. Otherwise any ErrorType starting with the
        /// INSUFFICIENT_PERMISSION_ prefix counts, whether or not
        /// GetTransferErrorForPermissionErrorType knows it.
        /// </summary>
        private static bool IsResponseErrorTypePermissionError(this IBaseHttpResponse response)
        {
            if (response.ErrorType == null)
            {
                return false;
            }

            return response.ErrorType.StartsWith("INSUFFICIENT_PERMISSION_");
        }

        /// <summary>
        /// Reached only after IsResponseErrorTypePermissionError returned true, so ErrorType is
        /// non-null there. Known permission strings map to specific codes; any other string with
        /// the prefix gives InsufficientPermissionsUnknown.
        /// </summary>
        private static TransferError GetTransferErrorForPermissionErrorType(this IBaseHttpResponse response)
        {
            if (response.ErrorType == null)
            {
                return TransferError.None;
            }

            switch (response.ErrorType)
            {
                case "INSUFFICIENT_PERMISSION_FOR_DOWNLOAD":
                {
                    return TransferError.InsufficientPermissionsForDownload;
                }
                case "INSUFFICIENT_PERMISSION_FOR_ADD_CHILD":
                {
                    return TransferError.InsufficientPermissionsForAddChild;
                }
                case "INSUFFICIENT_PERMISSION_FOR_MOVE":
                {
                    return TransferError.InsufficientPermissionsForMove;
                }
                case "INSUFFICIENT_PERMISSION_FOR_PURGE":
                {
                    return TransferError.InsufficientPermissionsForPurge;
                }
                case "INSUFFICIENT_PERMISSION_FOR_SHARE":
                {
                    return TransferError.InsufficientPermissionsForShare;
                }
                case "INSUFFICIENT_PERMISSION_FOR_TRASH_RESTORE":
                {
                    return TransferError.InsufficientPermissionsForTrashRestore;
                }
                case "INSUFFICIENT_PERMISSION_FOR_UPDATE_CONTENT":
                {
                    return TransferError.InsufficientPermissionsForUpdateContent;
                }
                case "INSUFFICIENT_PERMISSION_FOR_UPDATE_METADATA":
                {
                    return TransferError.InsufficientPermissionsForUpdateMetadata;
                }
            }

            return TransferError.InsufficientPermissionsUnknown;
        }

        ///
        /// <remarks>
        /// This method will always write an Error or Fatal to the <see cref="Logger"/> if the exception cannot
        /// be recognized. The exception specific message should be logged in advance to the context of the
        /// failure. This method is used for stats collection only.
        ///
        /// When logging an exception, if debugging, and a debugger is attached then this method will break
        /// on the <see cref="Debugger.Break"/> line. This should allow a debugger to be able to see any unknown
        /// exceptions for the installed CrashStore.
        /// </remarks>
        public static TransferError ToTransferError([CanBeNull] this Exception e)
        {
            // All classification happens in InternalToTransferError. Every call then writes one
            // log entry at a level chosen by GetLogLevelFromErrorCode, so each public helper that
            // classifies through here also logs. A null exception gives None, logged at Verbose.
            var errorCode = e.InternalToTransferError();

            var level = errorCode.GetLogLevelFromErrorCode();

            Logger.Write(level, e, "A transfer error of {errorCode}.", errorCode);

            return errorCode;
        }

        /// <summary>
        /// Benign outcomes are Verbose: None, and the multipart states meaning the upload already
        /// finished, was aborted, or is still completing. Unknown and Fatal are Error, and every
        /// other code is Debug.
        /// </summary>
        private static LogEventLevel GetLogLevelFromErrorCode(this TransferError errorCode)
        {
            switch (errorCode)
            {
                case TransferError.None:
                {
                    return LogEventLevel.Verbose;
                }

                case TransferError.Unknown:
                case TransferError.Fatal:
                {
                    return LogEventLevel.Error;
                }

                case TransferError.MultipartUploadAlreadyCompleted:
                case TransferError.MultipartUploadAlreadyAborted:
                case TransferError.MultipartUploadCompletionInProgress:
                {
                    return LogEventLevel.Verbose;
                }
            }

            return LogEventLevel.Debug;
        }

        ///
        /// <remarks>
        /// Adding a new exception that affects the amount of stats data available can be added here.
        /// The level of data here should be the minimal amount potentially
        /// needed to categorize issues such as category (network, database, etc) and error message e.g. file in use.
        /// Additional information, such as the file size, or the retry rule can be written as a separate log.
        /// </remarks>
        private static TransferError InternalToTransferError(this Exception e)
        {
            // No exception means no error.
            if (e == null)
            {
                return TransferError.None;
            }

            // The aggregate is replaced by its base exception so the type checks below see the
            // underlying failure instead of the wrapper.
            if (e is AggregateException aggregateException)
            {
                e = aggregateException.GetBaseException() ?? e;
            }

            // Cancellation and the fallback-to-create-delete signal are not failures, so they map
            // to None, which gives Waiting and a non-retriable result.
            if (e is TaskCanceledException ||
                e is OperationCanceledException ||
                e is FallbackToCreateDeleteException)
            {
                return TransferError.None;
            }

            // The first matching branch wins, and `is` also matches subclasses.
            // FileNotFoundException, DirectoryNotFoundException, DriveNotFoundException and
            // PathTooLongException derive from IOException and are tested before the IOException
            // branch. Because of that order they get their own codes instead of going through the
            // system error code lookup. A new subclass must sit above its base type to be
            // distinguished.
            if (e is ObservableStreamTimeoutException ||
                e is RequestTimeoutException ||
                e is ResumableFileFailedException ||
                e is ResumableFileAbortedException ||
                e is PendingNodeAbortRetryException ||
                e is HttpRequestException ||
                e is WebException ||
                e is SocketException ||
                e is ProtocolViolationException)
            {
                return TransferError.NetworkError;
            }
            else if (e is RootDirectoryUploadException)
            {
                return TransferError.RootDirectoryUploaded;
            }
            else if (e is NodeKindException)
            {
                return TransferError.CloudDriveNodeConflict;
            }
            else if (e is FileSizeTooLargeException)
            {
                return TransferError.CloudDriveFileSizeLimitExceeded;
            }
            else if (e is ResumableFileNeedsCompletionException ||
                     e is ResumableFileCompletingException ||
                     e is PendingNodeRetryLaterException)
            {
                return TransferError.NeedsCompletion;
            }
            else if (e is ResumableFileRetryLaterException)
            {
                return TransferError.NoResumeState;
            }
            else if (e is FileConflictException)
            {
                return TransferError.FileConflict;
            }
            else if (e is UnauthorizedAccessException)
            {
                return TransferError.UnauthorizedAccess;
            }
            else if (e is SecurityException)
            {
                return TransferError.Security;
            }
            else if (e is FileOverQuotaException)
            {
                return TransferError.CloudDriveOverQuota;
            }
            else if (e is PathTooLongException)
            {
                return TransferError.PathTooLong;
            }
            else if (e is FileNotFoundException)
            {
                return TransferError.FileNotFound;
            }
            else if (e is DirectoryNotFoundException)
            {
                return TransferError.FolderNotFound;
            }
            else if (e is DriveNotFoundException)
            {
                return TransferError.DriveNotFound;
            }
            else if (e is MultipartUploadPartFailedException ||
                     e is MultipartUploadFailedException)
            {
                return TransferError.MultipartUploadFailed;
            }
            else if (e is MultipartUploadAlreadyCompletedException)
            {
                return TransferError.MultipartUploadAlreadyCompleted;
            }
            else if (e is MultipartUploadCompletionInProgressException)
            {
                return TransferError.MultipartUploadCompletionInProgress;
            }
            else if (e is TemporaryFileAccessException)
            {
                return TransferError.TemporaryFileAccess;
            }
            else if (e is IBaseHttpResponse response)
            {
                return response.ToTransferError();
            }
            else if (e is FileSystemEventException && e.InnerException != null)
            {
                return e.InnerException.ToTransferError();
            }
            // we need to explicitly cast the error, because we emit a NSErrorException when the
            // NSError contains an exception.
            else if (e is AmazonNSErrorException amazonNsErrorException)
            {
                var error = amazonNsErrorException.Error;

                if (error.Domain == Foundation.NSError.CocoaErrorDomain)
                {
                    // The native error code is narrowed to int and cast to NSCocoaError so it can
                    // be compared against the named Cocoa codes.
                    var code = (Foundation.NSCocoaError)(int)error.Code;
                    if (code == Foundation.NSCocoaError.FileReadNoSuchFile ||
                        code == Foundation.NSCocoaError.FileNoSuchFile)
                    {
                        return TransferError.FileNotFound;
                    }
                    else if (code == Foundation.NSCocoaError.FileWriteOutOfSpace)
                    {
                        return TransferError.OutOfStorage;
                    }
                    else if (code == Foundation.NSCocoaError.FileWriteNoPermission ||
                             code == Foundation.NSCocoaError.FileReadNoPermission ||
                             code == Foundation.NSCocoaError.FileWriteNoPermission)
                    {
                        return TransferError.Security;
                    }
                    else if (code == Foundation.NSCocoaError.FileWriteInvalidFileName ||
                             code == Foundation.NSCocoaError.FileReadInvalidFileName)
                    {
                        return TransferError.InvalidCharacters;
                    }
                    else if (code == Foundation.NSCocoaError.FileLocking)
                    {
                        return TransferError.FileInUse;
                    }
                    // Any other Cocoa code is reported as a generic IO error.
                    return TransferError.IO;
                }
            }

            // IO exceptions are classified by the numeric system error code that SystemErrorCodes
            // extracts. Several codes can share one TransferError, and two groups both map to
            // DriveNotFound.
            if (e is IOException)
            {
                var systemErrorCode = SystemErrorCodes.GetSystemErrorCodeFromException(e);
                switch (systemErrorCode)
                {
                    case 19:
                    {
                        return TransferError.Security;
                    }
                    case 5:
                    case 1920:
                    {
                        return TransferError.UnauthorizedAccess;
                    }
                    case 2:
                    case 124:
                    {
                        return TransferError.FileNotFound;
                    }
                    case 3:
                    {
                        return TransferError.FolderNotFound;
                    }
                    case 39:
                    case 112:
                    {
                        return TransferError.OutOfStorage;
                    }
                    case 206:
                    {
                        return TransferError.PathTooLong;
                    }
                    case 32:
                    case 33:
                    {
                        return TransferError.FileInUse;
                    }
                    case 21:
                    {
                        return TransferError.DriveNotFound;
                    }
                    case 53:
                    case 64:
                    case 67:
                    case 1326:
                    {
                        return TransferError.NetworkDriveNotFound;
                    }

                    case 6:
                    case 25:
                    {
                        return TransferError.DriveNotFound;
                    }
                    // An unlisted code is recorded in the crash log and logged with its value,
                    // then reported as IO, which is retriable.
                    default:
                    {
                        WriteCrashLog(e);

                        Logger.Warning($"IO Error {e} with HResult of {systemErrorCode} occurred.");

                        return TransferError.IO;
                    }
                }
            }
            else if (e.InnerException != null)
            {
                return e.InnerException.ToTransferError();
            }

            // Nothing matched and there is no inner exception to try, so the exception is recorded
            // for later analysis and reported as Unknown.
            WriteCrashLog(e);

            return TransferError.Unknown;
        }

        /// <summary>
        /// Records the exception under the transfer crash category.
        /// </summary>
        private static void WriteCrashLog(Exception e)
        {
            App.WriteCrashLog(Crash.Transfer, e, $"Unknown IO Exception");
        }

        /// <summary>
        /// Wraps the response in an exception so the crash log accepts it, under the same transfer
        /// category.
        /// </summary>
        private static void WriteCrashLog(IBaseHttpResponse response)
        {
            App.WriteCrashLog(
                Crash.Transfer,
                new AmazonHttpResponseException(response),
                $"Unknown Http Response Exception");
        }

        /// <summary>
        /// Attempts to return the innermost exception from the hierarchy.
        /// </summary>
        /// <param name="ex">
        /// The exception to unwrap.
        /// </param>
        /// <returns>
        /// Returns an innermost exception in the situation where there is
        /// only one inner exception at a level in the hierarchy.
        ///
        /// Return ex if there is more than one inner exception.
        /// </returns>
        public static Exception TryUnwrap(this AggregateException ex)
        {
            // Walks down while the current exception is an AggregateException holding exactly one
            // inner exception. For example, an aggregate wrapping an aggregate that wraps an
            // IOException yields the IOException. An aggregate with two inner exceptions stops the
            // walk at that level.
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            Exception current = ex,
                      previous = ex;

            while (current is AggregateException aggregateException &&
                   aggregateException.InnerExceptions.Count == 1)
            {
                previous = current.InnerException;
                current = current.InnerException;
            }

            return previous ??
                   throw new InvalidOperationException($"{nameof(previous)} cannot be null");
        }

        /// <summary>
        /// Attempts to get a specific typed exception from the specified aggregate exception.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the exception to find in the aggregate stack.
        /// </typeparam>
        /// <param name="ex">
        /// The aggregate exception to look for <typeparamref name="T"/> in.
        /// </param>
        /// <returns>
        /// Will return null if the exception was not found.
        /// Other ex, will return the first instance (breadth-first) as a <typeparamref name="T"/>.
        /// </returns>
        [CanBeNull]
        public static T TryUnwrapAs<T>(
            this Exception ex) where T : Exception
        {
            // For an aggregate, picks the first inner exception, in order, whose subtree contains
            // a T, then recurses into it. If none match, FirstOrDefault gives null and the method
            // returns null. For example, an aggregate of [IOException, aggregate of
            // [SocketException]] with T as SocketException skips the IOException and returns the
            // SocketException. A non-aggregate is simply cast with `as`.
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            if (ex is AggregateException aggregateException)
            {
                // InnerExceptions does not reflect the full stack of inner exceptions
                // so we have to use recursion to walk the stack.
                ex = (Exception)
                     aggregateException.InnerExceptions
                                       .Where(e => e.IsExceptionOfType<T>())
                                       .Select(TryUnwrapAs<T>)
                                       .FirstOrDefault();
            }

            return ex as T;
        }

        /// <summary>
        /// Checks if the exception is of the specific type, unwrapping an AggregateException if necessary.
        /// </summary>
        /// <typeparam name="T">
        /// The exception type to check against.
        /// </typeparam>
        /// <param name="ex">
        /// The exception to check.
        /// </param>
        /// <returns>
        /// Returns true if the exception is of the specific type.
        ///
        /// Returns true if the exception is an AggregateException and one of the inner
        /// exceptions is the specificed type.
        ///
        /// Returns false otherwise.
        /// </returns>
        public static bool IsExceptionOfType<T>(
            this Exception ex) where T : Exception
        {
            // Recurses through nested AggregateException.InnerExceptions only, so a T hidden in
            // the InnerException chain of a non-aggregate exception is not found. For example, an
            // aggregate holding an aggregate holding a SocketException returns true for T as
            // SocketException.
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            if (ex is AggregateException aggregateException &&
                aggregateException.InnerExceptions
                                  .Where(e => e.IsExceptionOfType<T>())
                                  .Any())
            {
                return true;
            }

            return ex is T;
        }

        public static bool IsFilePermissionException(
            this Exception exception)
        {
            // Direct permission exception types return at once. Anything else goes through full
            // classification, which logs. This also catches IOExceptions whose system error code
            // maps to Security or UnauthorizedAccess, Cocoa no-permission errors, and wrappers
            // whose inner exception is a permission error.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            if (exception is SecurityException ||
                exception is UnauthorizedAccessException)
            {
                return true;
            }

            var errorType = exception.ToTransferError();

            return (errorType == TransferError.Security ||
                    errorType == TransferError.UnauthorizedAccess);
        }

        public static bool IsFilePermissionOrIOException(
            this Exception exception)
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            // A type test only, with no classification or logging. Every IOException subclass
            // counts, and so does any NSError-based exception, whatever its domain or code.
            if (exception is SecurityException ||
                exception is UnauthorizedAccessException ||
                exception is IOException)
            {
                return true;
            }
            else if (exception is AmazonNSErrorException ||
                     exception is Foundation.NSErrorException)
            {
                return true;
            }

            return false;
        }

        public static bool IsCdsPermissionException(
            this Exception exception)
        {
            // True only for exceptions that carry an HTTP response whose ErrorType has the
            // service's permission prefix.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            return exception is IBaseHttpResponse response &&
                   response.IsResponseErrorTypePermissionError();
        }

        /// <summary>
        /// Adding a key that is already present makes Add throw. That exception, or any other from
        /// Add, is swallowed and reported as false, so callers can attach diagnostic data without
        /// risking a second exception.
        /// </summary>
        public static bool TryAddData(
            this Exception exception,
            object key,
            [CanBeNull] object value)
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));
            if (key == null) throw new ArgumentNullException(nameof(key));

            try
            {
                exception.Data?.Add(key, value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsDatabaseException(
            this Exception exception)
        {
            // Tests only the outer exception's type; wrapped or aggregated database exceptions are
            // not found.
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            return exception is DatabaseRetryFailedException ||
                   exception is DatabaseAlreadyInTransaction ||
                   exception is DatabaseWriteLockTimeoutException ||
                   exception is SQLiteException;
        }

        /// <summary>
        /// The retriable set includes Unknown and BadRequest, so unexpected failures are retried.
        /// Every code not listed, including None, NeedsCompletion and the multipart completion
        /// states, is not retriable, which lets ToTransferStatus reach its later cases.
        /// </summary>
        private static bool IsRetriableTransferError(this TransferError errorCode)
        {
            switch (errorCode)
            {
                case TransferError.Unknown:
                case TransferError.NetworkError:
                case TransferError.IO:
                case TransferError.BadRequest:
                case TransferError.FileInUse:
                case TransferError.NoResumeState:
                case TransferError.ParentNodeUnavailable:
                case TransferError.MultipartUploadUnknown:
                    return true;
            }

            return false;
        }

        public static bool IsRetriableException(
            [CanBeNull] this Exception e)
        {
            // A null exception classifies as None and so is not retriable; like the other
            // classifiers, this logs through ToTransferError.
            var errorCode = e.ToTransferError();

            return errorCode.IsRetriableTransferError();
        }
    }
}
