/*
 * Turns transfer status and error enum values into localized user-facing text, and into coarser
 * summary states. Five static dictionaries map enum values to resource keys. The lookup methods
 * index one dictionary, pass the key to Strings.Localize, and rethrow a missing key as a
 * KeyNotFoundException that names the value. GetToolTip and GetDisplayString build on those
 * lookups, choosing between status text and error text from the status, the error and a retry
 * flag. GetHighestPriorityStatus reduces a combined flag value to one status, and ToUserStatus
 * folds statuses into the smaller UserStatus set.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.Helpers
{
    /// <summary>
    /// Every public member is an extension method, so callers write status.GetUploadString() or
    /// error.GetShortString(). The only state is the five private read-only maps, which are filled
    /// once and then only indexed.
    /// </summary>
    public static class TransferEnumExtensions
    {
        /// <summary>
        /// Upload wording for each status. Several statuses share one key: None and Waiting both
        /// show the waiting text, Completing and MultipartUploadCompleting both show completing,
        /// and both Ignored variants share one ignored text. GetToolTip and GetDisplayString fall
        /// back to GetUploadString, so a status missing here makes those methods throw too. A
        /// duplicate key in this initializer would throw during type initialization, and then no
        /// method of the class could be used.
        /// </summary>
        private static readonly Dictionary<TransferStatus, string> UploadStatusStringMap = new Dictionary<TransferStatus, string>
        {
            { TransferStatus.None, "clouddrive_desktop_statuswindow_statuswaiting" },
            { TransferStatus.Waiting, "clouddrive_desktop_statuswindow_statuswaiting" },
            { TransferStatus.Processing, "clouddrive_desktop_upload_statuswindow_statusuploading" },
            { TransferStatus.Retrying, "clouddrive_desktop_statuswindow_statusretrying" },
            { TransferStatus.Completing, "clouddrive_desktop_statuswindow_statuscompleting" },
            { TransferStatus.Completed, "clouddrive_desktop_statuswindow_statuscompleted" },
            { TransferStatus.Ignored, "clouddrive_desktop_upload_statuswindow_statusignored" },
            { TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads, "clouddrive_desktop_upload_statuswindow_statusignored" },
            { TransferStatus.Skipped, "clouddrive_desktop_upload_statuswindow_statusskipped" },
            { TransferStatus.Canceled, "clouddrive_desktop_statuswindow_statuscanceled" },
            { TransferStatus.Errored, "clouddrive_desktop_statuswindow_statusfailed" },
            { TransferStatus.MultipartUploadCompleting, "clouddrive_desktop_statuswindow_statuscompleting" }
        };

        /// <summary>
        /// Download wording for each status, with download-specific keys for Processing, Ignored
        /// and Skipped. Unlike the upload and sync maps, it has no Completing entry, so
        /// GetDownloadString(TransferStatus.Completing) reaches its catch block and throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<TransferStatus, string> DownloadStatusStringMap = new Dictionary<TransferStatus, string>
        {
            { TransferStatus.None, "clouddrive_desktop_statuswindow_statuswaiting" },
            { TransferStatus.Waiting, "clouddrive_desktop_statuswindow_statuswaiting" },
            { TransferStatus.Processing, "clouddrive_desktop_upload_statuswindow_statusdownloading" },
            { TransferStatus.Retrying, "clouddrive_desktop_statuswindow_statusretrying" },
            { TransferStatus.Completed, "clouddrive_desktop_statuswindow_statuscompleted" },
            { TransferStatus.Ignored, "clouddrive_desktop_download_statuswindow_statusignored" },
            { TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads, "clouddrive_desktop_download_statuswindow_statusignored" },
            { TransferStatus.Skipped, "clouddrive_desktop_download_statuswindow_statusskipped" },
            { TransferStatus.Canceled, "clouddrive_desktop_statuswindow_statuscanceled" },
            { TransferStatus.Errored, "clouddrive_desktop_statuswindow_statusfailed" },
            { TransferStatus.MultipartUploadCompleting, "clouddrive_desktop_statuswindow_statuscompleting" }
        };

        /// <summary>
        /// Sync wording for each status. Processing uses a generic processing key, and Ignored and
        /// Skipped reuse the download keys. It covers the same statuses as the upload map.
        /// </summary>
        private static readonly Dictionary<TransferStatus, string> SyncStatusStringMap = new Dictionary<TransferStatus, string>
        {
            { TransferStatus.None, "clouddrive_desktop_statuswindow_statuswaiting" },
            { TransferStatus.Waiting, "clouddrive_desktop_statuswindow_statuswaiting" },
            { TransferStatus.Processing, "clouddrive_desktop_statuswindow_statusprocessing" },
            { TransferStatus.Retrying, "clouddrive_desktop_statuswindow_statusretrying" },
            { TransferStatus.Completing, "clouddrive_desktop_statuswindow_statuscompleting" },
            { TransferStatus.Completed, "clouddrive_desktop_statuswindow_statuscompleted" },
            { TransferStatus.Ignored, "clouddrive_desktop_download_statuswindow_statusignored" },
            { TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads, "clouddrive_desktop_download_statuswindow_statusignored" },
            { TransferStatus.Skipped, "clouddrive_desktop_download_statuswindow_statusskipped" },
            { TransferStatus.Canceled, "clouddrive_desktop_statuswindow_statuscanceled" },
            { TransferStatus.Errored, "clouddrive_desktop_statuswindow_statusfailed" },
            { TransferStatus.MultipartUploadCompleting, "clouddrive_desktop_statuswindow_statuscompleting" }
        };

        /// <summary>
        /// Short error captions. Many errors collapse to one caption: all nine
        /// InsufficientPermissions values share one key, and the multipart failures share another.
        /// None, Unknown, NoResumeState, TargetTypeUnknown, BadRequest and MultipartUploadUnknown
        /// all show the unknown text. NeedsCompletion and MultipartUploadCompletionInProgress show
        /// the completing status text instead of an error. The key set matches LongErrorStringMap
        /// entry for entry, so a TransferError added to only one map makes only one of
        /// GetShortString and GetLongString throw.
        /// </summary>
        private static readonly Dictionary<TransferError, string> ShortErrorStringMap = new Dictionary<TransferError, string>
        {
            { TransferError.None, "clouddrive_desktop_statuswindow_errorshortunknown" },
            { TransferError.Unknown, "clouddrive_desktop_statuswindow_errorshortunknown" },
            { TransferError.Fatal, "clouddrive_desktop_statuswindow_errorshortfatal" },
            { TransferError.CloudDriveNodeConflict, "clouddrive_desktop_statuswindow_errorshortobjectconflict" },
            { TransferError.ProtectedFolderConflict, "clouddrive_desktop_statuswindow_errorshortobjectconflict" },
            { TransferError.OutOfStorage, "clouddrive_desktop_statuswindow_errorshortoutofstorage" },
            { TransferError.PathTooLong, "clouddrive_desktop_statuswindow_errorshortpathtoolong" },
            { TransferError.FileInUse, "clouddrive_desktop_statuswindow_errorshortfileinuse" },
            { TransferError.UnauthorizedAccess, "clouddrive_desktop_statuswindow_errorshortpermissions" },
            { TransferError.NetworkError, "clouddrive_desktop_statuswindow_errorshortnetworkerror" },
            { TransferError.IO, "clouddrive_desktop_statuswindow_errorshortio" },
            { TransferError.CloudDriveOverQuota, "clouddrive_desktop_statuswindow_errorshortclouddriveoverquota" },
            { TransferError.Security, "clouddrive_desktop_statuswindow_errorshortpermissions" },
            { TransferError.FileConflict, "clouddrive_desktop_statuswindow_errorshort_local_fileconflict" },
            { TransferError.NodeNotFound, "clouddrive_desktop_statuswindow_errorshort_local_filenotfound" },
            { TransferError.FileNotFound, "clouddrive_desktop_statuswindow_errorshort_local_filenotfound" },
            { TransferError.FolderNotFound, "clouddrive_desktop_statuswindow_errorshort_local_foldernotfound" },
            { TransferError.DriveNotFound, "clouddrive_desktop_statuswindow_errorshort_local_drivenotfound" },
            { TransferError.NetworkDriveNotFound, "clouddrive_desktop_statuswindow_errorshort_local_networkdrivenotfound" },
            { TransferError.RootDirectoryUploaded, "clouddrive_desktop_statuswindow_errorshort_local_rootdirectoryuploaded" },
            { TransferError.CloudDriveFileSizeLimitExceeded, "clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidCharacters, "clouddrive_desktop_statuswindow_errorshort_pathinvalidcharacters" },
            { TransferError.PathCollision, "clouddrive_desktop_statuswindow_errorshort_filepathcollision" },
            { TransferError.InsufficientPermissionsForMove, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForUpdateMetadata, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForTrashRestore, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForPurge, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForDownload, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForShare, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForAddChild, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsForUpdateContent, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.InsufficientPermissionsUnknown, "clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions" },
            { TransferError.NeedsCompletion, "clouddrive_desktop_statuswindow_statuscompleting" },
            { TransferError.NoResumeState, "clouddrive_desktop_statuswindow_errorshortunknown" },
            { TransferError.ParentNodeUnavailable, "clouddrive_desktop_statuswindow_errorshortfatal" },
            { TransferError.MissingFileData, "clouddrive_desktop_statuswindow_errorshortmissingfiledata" },
            { TransferError.PhotoLibraryEditedContentNotFound, "clouddrive_desktop_statuswindow_errorshort_local_filenotfound" },
            { TransferError.NeedsPhotoLibraryPermissions, "clouddrive_desktop_photolibrary_grantpermissions" },
            { TransferError.MultipartUploadFileSizeLimitExceeded, "clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidNodeKind, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.InvalidNodeStateForUpdate, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.AuthenticationError, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.PreconditionFailed, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.TooManyRequests, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadNotFound, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadInvalidRequest, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadCompletionMissingParts, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadAlreadyCompleted, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadAlreadyAborted, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadExpired, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.MultipartUploadCompletionInProgress, "clouddrive_desktop_statuswindow_statuscompleting" },
            { TransferError.MultipartUploadFailed, "clouddrive_desktop_statuswindow_errorshortmultipartupload" },
            { TransferError.TemporaryFileAccess, "clouddrive_desktop_statuswindow_errorshortpermissions" },
            { TransferError.TargetTypeUnknown, "clouddrive_desktop_statuswindow_errorshortunknown" },
            { TransferError.BadRequest, "clouddrive_desktop_statuswindow_errorshortunknown" },
            { TransferError.MultipartUploadUnknown, "clouddrive_desktop_statuswindow_errorshortunknown" }
        };

        /// <summary>
        /// Long error explanations, which the tooltips use. This map separates cases that the short
        /// map merges. Each InsufficientPermissions value gets its own reason, and
        /// ProtectedFolderConflict gets a sync-window message. NodeNotFound gets a cloud not-found
        /// text, while its short caption is the local file-not-found one. ParentNodeUnavailable
        /// gets a parent-missing text instead of the fatal one.
        /// </summary>
        private static readonly Dictionary<TransferError, string> LongErrorStringMap = new Dictionary<TransferError, string>
        {
            { TransferError.None, "clouddrive_desktop_statuswindow_errorlongunknown" },
            { TransferError.Unknown, "clouddrive_desktop_statuswindow_errorlongunknown" },
            { TransferError.Fatal, "clouddrive_desktop_statuswindow_errorlongfatal" },
            { TransferError.CloudDriveNodeConflict, "clouddrive_desktop_statuswindow_errorlongobjectconflict" },
            { TransferError.ProtectedFolderConflict, "clouddrive_desktop_syncwindow_cantsyncprotectedfolder" },
            { TransferError.OutOfStorage, "clouddrive_desktop_statuswindow_errorlongoutofstorage" },
            { TransferError.PathTooLong, "clouddrive_desktop_statuswindow_errorlongpathtoolong" },
            { TransferError.FileInUse, "clouddrive_desktop_statuswindow_errorlongfileinuse" },
            { TransferError.UnauthorizedAccess, "clouddrive_desktop_statuswindow_errorlongpermissions" },
            { TransferError.NetworkError, "clouddrive_desktop_statuswindow_errorlongnetworkerror" },
            { TransferError.IO, "clouddrive_desktop_statuswindow_errorlongio" },
            { TransferError.CloudDriveOverQuota, "clouddrive_desktop_statuswindow_errorlongclouddriveoverquota" },
            { TransferError.Security, "clouddrive_desktop_statuswindow_errorlongpermissions" },
            { TransferError.FileConflict, "clouddrive_desktop_statuswindow_errorlong_local_fileconflict" },
            { TransferError.NodeNotFound, "clouddrive_desktop_statuswindow_errorlong_cloud_nodenotfound" },
            { TransferError.FileNotFound, "clouddrive_desktop_statuswindow_errorlong_local_filenotfound" },
            { TransferError.FolderNotFound, "clouddrive_desktop_statuswindow_errorlong_local_foldernotfound" },
            { TransferError.DriveNotFound, "clouddrive_desktop_statuswindow_errorlong_local_drivenotfound" },
            { TransferError.NetworkDriveNotFound, "clouddrive_desktop_statuswindow_errorlong_local_networkdrivenotfound" },
            { TransferError.RootDirectoryUploaded, "clouddrive_desktop_statuswindow_errorlong_local_rootdirectoryuploaded" },
            { TransferError.CloudDriveFileSizeLimitExceeded, "clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidCharacters, "clouddrive_desktop_statuswindow_errorlong_pathinvalidcharacters" },
            { TransferError.PathCollision, "clouddrive_desktop_statuswindow_errorlong_filepathcollision" },
            { TransferError.InsufficientPermissionsForMove, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForMove" },
            { TransferError.InsufficientPermissionsForUpdateMetadata, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateMetadata" },
            { TransferError.InsufficientPermissionsForTrashRestore, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForTrashRestore" },
            { TransferError.InsufficientPermissionsForPurge, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForPurge" },
            { TransferError.InsufficientPermissionsForDownload, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForDownload" },
            { TransferError.InsufficientPermissionsForShare, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForShare" },
            { TransferError.InsufficientPermissionsForAddChild, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForAddChild" },
            { TransferError.InsufficientPermissionsForUpdateContent, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateContent" },
            { TransferError.InsufficientPermissionsUnknown, "clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_Unknown" },
            { TransferError.NeedsCompletion, "clouddrive_desktop_statuswindow_statuscompleting_detail" },
            { TransferError.NoResumeState, "clouddrive_desktop_statuswindow_errorlongunknown" },
            { TransferError.ParentNodeUnavailable, "clouddrive_desktop_statuswindow_errorlongparentdoesnotexist" },
            { TransferError.MissingFileData, "clouddrive_desktop_statuswindow_errorlongmissingfiledata" },
            { TransferError.PhotoLibraryEditedContentNotFound, "clouddrive_desktop_statuswindow_errorlong_local_filenotfound" },
            { TransferError.NeedsPhotoLibraryPermissions, "clouddrive_desktop_photolibrary_confirmpermissions" },
            { TransferError.MultipartUploadFileSizeLimitExceeded, "clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded" },
            { TransferError.InvalidNodeKind, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.InvalidNodeStateForUpdate, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.AuthenticationError, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.PreconditionFailed, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.TooManyRequests, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadNotFound, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadInvalidRequest, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadCompletionMissingParts, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadAlreadyCompleted, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadAlreadyAborted, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadExpired, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.MultipartUploadCompletionInProgress, "clouddrive_desktop_statuswindow_statuscompleting_detail" },
            { TransferError.MultipartUploadFailed, "clouddrive_desktop_statuswindow_errorlongmultipartupload" },
            { TransferError.TemporaryFileAccess, "clouddrive_desktop_statuswindow_errorlongpermissions" },
            { TransferError.TargetTypeUnknown, "clouddrive_desktop_statuswindow_errorlongunknown" },
            { TransferError.BadRequest, "clouddrive_desktop_statuswindow_errorlongunknown" },
            { TransferError.MultipartUploadUnknown, "clouddrive_desktop_statuswindow_errorlongunknown" }
        };

        /// <summary>
        /// Looks the error up in LongErrorStringMap and localizes the key. A null result from
        /// Strings.Localize becomes InvalidOperationException. An unlisted error becomes a
        /// KeyNotFoundException whose message names the error, with the dictionary's exception as
        /// its inner exception. A KeyNotFoundException raised inside Strings.Localize is rethrown
        /// in the same way. Any other exception passes through unchanged.
        /// </summary>
        public static string GetLongString(this TransferError error)
        {
            try
            {
                return (Strings.Localize(LongErrorStringMap[error])) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetLongString(Amazon.CloudDrive.Database.TransferError)' is null.");
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", e);
            }
        }

        /// <summary>
        /// Builds a two-part text: the long explanation for the error, then the will-retry
        /// sentence. AppendLine ends the first part with Environment.NewLine, and nothing follows
        /// the retry sentence. GetToolTip uses this method for a Waiting transfer that carries an
        /// error.
        /// </summary>
        public static string GetLongStringWithRetry(this TransferError error)
        {
            try
            {
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine(error.GetLongString());
                stringBuilder.Append(Strings.clouddrive_desktop_statuswindow_errorlong_willretry);

                return (stringBuilder.ToString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetLongStringWithRetry(Amazon.CloudDrive.Database.TransferError)' is null.");
            }
            catch (KeyNotFoundException e)
            {
                // GetLongString has already wrapped a missing key, so it is wrapped a second time
                // here. The message stays the same, and the first wrapper becomes the inner
                // exception.
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", e);
            }
        }

        /// <summary>
        /// Uses the same lookup as GetLongString, but against ShortErrorStringMap. GetDisplayString
        /// calls it for errored transfers and for the photo-library permission case.
        /// </summary>
        public static string GetShortString(this TransferError error)
        {
            try
            {
                return (Strings.Localize(ShortErrorStringMap[error])) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetShortString(Amazon.CloudDrive.Database.TransferError)' is null.");
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferError: {error}", e);
            }
        }

        /// <summary>
        /// Reports whether the error is one of five values. IO counts, along with the file, folder,
        /// drive and edited-photo not-found cases. NodeNotFound, NetworkDriveNotFound, None and
        /// every other unlisted value return false.
        /// </summary>
        public static bool IsFileOrFolderMissingError(this TransferError error)
        {
            switch (error)
            {
                case TransferError.IO:
                case TransferError.FileNotFound:
                case TransferError.FolderNotFound:
                case TransferError.DriveNotFound:
                case TransferError.PhotoLibraryEditedContentNotFound:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Chooses tooltip text from the status first and the error second. The error is consulted
        /// only for Errored, Waiting and Ignored, and every other status ignores it.
        /// </summary>
        public static string GetToolTip(this TransferStatus status, TransferError error)
        {
            switch (status)
            {
                // Completing always gets the detailed completing text, whatever the error.
                case TransferStatus.Completing:
                    return (Strings.clouddrive_desktop_statuswindow_statuscompleting_detail) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // Errored shows the long error text. An error missing from LongErrorStringMap
                // makes the tooltip throw instead of falling back.
                case TransferStatus.Errored:
                    return (error.GetLongString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // This guarded case must stay above the plain Waiting case. C# tests cases in
                // order, and a plain Waiting case placed first would make this one unreachable,
                // which is a compile error. With no error, the tooltip is the waiting text from
                // the upload map.
                case TransferStatus.Waiting when error == TransferError.None:
                    return (status.GetUploadString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // Waiting with any recorded error shows the long explanation followed by the
                // will-retry line. For example, Waiting with NetworkError gives the long
                // network-error text, a newline, and then the retry sentence.
                case TransferStatus.Waiting:
                    return (error.GetLongStringWithRetry()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // Ignored with NeedsPhotoLibraryPermissions shows that error's long text, the
                // confirm-permissions key, instead of the generic ignored text.
                case TransferStatus.Ignored when error == TransferError.NeedsPhotoLibraryPermissions:
                    return (error.GetLongString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // Any other Ignored, whatever its error, gets the upload map's ignored text.
                case TransferStatus.Ignored:
                    return (status.GetUploadString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // This status has its own fixed tooltip text and never reaches the upload map's
                // shared ignored key.
                case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                    return (Strings.clouddrive_desktop_iosdedupeprompt_backupitem_tooltip) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");

                // The remaining statuses, such as None, Processing, Retrying, Skipped, Canceled
                // and Completed, use the upload-map wording, because this method has no download
                // or sync branch. A status absent from that map throws KeyNotFoundException.
                default:
                    return (status.GetUploadString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetToolTip(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError)' is null.");
            }
        }

        /// <summary>
        /// Picks short text by checks in a fixed order: an Errored status first, then a
        /// NeedsPhotoLibraryPermissions error under any status, then the attention flag, then the
        /// status text from the upload map. For example, status Waiting with
        /// NeedsPhotoLibraryPermissions and the flag true returns the grant-permissions caption,
        /// not the warning. Status Retrying with NetworkError and the flag false returns the
        /// retrying text, and the error is not shown.
        /// </summary>
        public static string GetDisplayString(
            this TransferStatus status,
            TransferError error,
            bool retryNeedsUserAttenttention)
        {
            // Errored with error None still returns text, because None maps to the unknown short
            // caption.
            if (status == TransferStatus.Errored)
                return (error.GetShortString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetDisplayString(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError,System.Boolean)' is null.");
            else if (error == TransferError.NeedsPhotoLibraryPermissions)
                return (error.GetShortString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetDisplayString(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError,System.Boolean)' is null.");
            else if (retryNeedsUserAttenttention)
                return (Strings.clouddrive_desktop_statuswindow_statuswarning) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetDisplayString(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError,System.Boolean)' is null.");
            // Reached only when no check above applied, and the error plays no part here.
            return (status.GetUploadString()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetDisplayString(Amazon.CloudDrive.Database.TransferStatus,Amazon.CloudDrive.Database.TransferError,System.Boolean)' is null.");
        }

        /// <summary>
        /// Localizes the upload-map key for the status. An unlisted status is rethrown as a
        /// KeyNotFoundException that names the status, and a null localization becomes
        /// InvalidOperationException. GetToolTip and GetDisplayString both end up here in their
        /// general case.
        /// </summary>
        public static string GetUploadString(this TransferStatus status)
        {
            try
            {
                return (Strings.Localize(UploadStatusStringMap[status])) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetUploadString(Amazon.CloudDrive.Database.TransferStatus)' is null.");
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferStatus: {status}", e);
            }
        }

        /// <summary>
        /// Uses the same pattern over DownloadStatusStringMap. That map has no Completing entry, so
        /// this is the one status lookup where TransferStatus.Completing throws.
        /// </summary>
        public static string GetDownloadString(this TransferStatus status)
        {
            try
            {
                return (Strings.Localize(DownloadStatusStringMap[status])) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetDownloadString(Amazon.CloudDrive.Database.TransferStatus)' is null.");
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferStatus: {status}", e);
            }
        }

        /// <summary>
        /// Uses the same pattern over SyncStatusStringMap, which has an entry for every status that
        /// the upload map has.
        /// </summary>
        public static string GetSyncString(this TransferStatus status)
        {
            try
            {
                return (Strings.Localize(SyncStatusStringMap[status])) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.Helpers.TransferEnumExtensions::GetSyncString(Amazon.CloudDrive.Database.TransferStatus)' is null.");
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException($"KeyNotFoundException for TransferStatus: {status}", e);
            }

        }

        /// <summary>
        /// Treats the argument as combined TransferStatus flags, tests each with IsFlagSet, and
        /// reduces them to one status by fixed priority: Errored, then Processing, then Waiting for
        /// any of Waiting, Retrying or Completing, otherwise Completed. For example, Processing
        /// with Completed returns Processing, and Errored with Waiting returns Errored. A value
        /// holding none of the five tested flags returns Completed. The result is always one of
        /// four values.
        /// </summary>
        public static TransferStatus GetHighestPriorityStatus(this TransferStatus statusBloom)
        {
            if (statusBloom.IsFlagSet(TransferStatus.Errored))
                return TransferStatus.Errored;
            if (statusBloom.IsFlagSet(TransferStatus.Processing))
                return TransferStatus.Processing;
            // Retrying and Completing are never returned themselves, and they report as Waiting.
            if (statusBloom.IsFlagSet(TransferStatus.Waiting) ||
                statusBloom.IsFlagSet(TransferStatus.Retrying) ||
                statusBloom.IsFlagSet(TransferStatus.Completing))
                return TransferStatus.Waiting;
            return TransferStatus.Completed;
        }

        /// <summary>
        /// Folds the detailed status into the smaller UserStatus set. Unlisted statuses, including
        /// None, Waiting, Retrying and Completing, fall to the default branch and become Waiting.
        /// </summary>
        public static UserStatus ToUserStatus(this TransferStatus status)
        {
            switch (status)
            {
                case TransferStatus.Errored:
                    return UserStatus.Failed;
                // MultipartUploadCompleting counts as Processing, while plain Completing falls to
                // the default branch and reads as Waiting.
                case TransferStatus.Processing:
                case TransferStatus.MultipartUploadCompleting:
                    return UserStatus.Processing;
                case TransferStatus.Canceled:
                    return UserStatus.Canceled;
                // Both Ignored variants report as Completed, so this level has no separate ignored
                // state.
                case TransferStatus.Completed:
                case TransferStatus.Ignored:
                case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                    return UserStatus.Completed;
                // Skipped keeps its own state instead of joining Completed.
                case TransferStatus.Skipped:
                    return UserStatus.Skipped;
                default:
                    return UserStatus.Waiting;
            }
        }
    }
}
