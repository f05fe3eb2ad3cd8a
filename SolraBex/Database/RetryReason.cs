/*
 * Enums that label transfer and schedule outcomes: why a record is retried, which error a schedule
 * shows, which error a transfer hit, and the transfer status as combinable bit flags.
 */
namespace Amazon.CloudDrive.Database
{
  public enum RetryReason
  {
    None,
    Error,
    ResumableCompleting,
    NetworkError,
    PreviouslyPaused,
    NoResumeState,
    RequestTimeOut,
    PendingNodeCompleting,
    DeferredUploads,
    ContentTypeFiltered,
    TryRecreateUnavailableDestination,
    FallbackToCreateDelete,
    /// <summary>
    /// Reupdate is fixed at 999, apart from the implicit values 0 through 11 above. Putting a new
    /// member earlier in the list would shift every later implicit value.
    /// </summary>
    Reupdate = 999
  }


  /// <summary>
  /// Each member has a Description attribute holding a resource-style string key; for None that key
  /// is empty.
  /// </summary>
  public enum ScheduleError
  {
    [System.ComponentModel.Description("")]
    None,
    [System.ComponentModel.Description("clouddrive_desktop_statuswindow_scheduleconfiguration_missinglocalpatherrormessage")]
    LocalFolderNotFound,
    [System.ComponentModel.Description("clouddrive_desktop_statuswindow_scheduleconfiguration_missingcloudpatherrormessage")]
    DestinationNodeNotAvailable,
    [System.ComponentModel.Description("clouddrive_desktop_statuswindow_scheduleconfiguration_missingexternaldrive_errormessage")]
    ExternalDriveMissing,
    [System.ComponentModel.Description("clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict")]
    NameConflict,
    [System.ComponentModel.Description("clouddrive_desktop_photolibrary_grantpermissions")]
    NeedsPhotoLibraryPermissions
  }

  /// <summary>
  /// Members without an initializer take the previous value plus one, so Unknown is 1 and
  /// BadRequest is 6. After that the values are explicit and sparse, jumping to 17, 48, 192 and
  /// 3088.
  /// </summary>
  public enum TransferError
  {
    None = 0,
    Unknown,
    Fatal,
    NetworkError,
    IO,
    TargetTypeUnknown,
    BadRequest,
    OutOfStorage = 17,
    PathTooLong = 18,
    FileInUse = 19,
    Security = 20,
    UnauthorizedAccess = 21,
    FileConflict = 24,
    FileNotFound = 25,
    FolderNotFound = 32,
    DriveNotFound = 33,
    NetworkDriveNotFound = 34,
    RootDirectoryUploaded = 35,
    InvalidCharacters = 36,
    PathCollision = 37,
    NeedsCompletion = 38,
    NoResumeState = 39,
    NeedsPhotoLibraryPermissions = 40,
    PhotoLibraryEditedContentNotFound = 41,
    TemporaryFileAccess = 48,
    
    CloudDriveOverQuota = 192,
    CloudDriveFileSizeLimitExceeded = 193,
    CloudDriveNodeConflict = 194,
    ProtectedFolderConflict = 195,
    InsufficientPermissionsForMove = 196,
    InsufficientPermissionsForUpdateMetadata = 197,
    InsufficientPermissionsForTrashRestore = 198,
    InsufficientPermissionsForPurge = 199,
    InsufficientPermissionsForDownload = 200,
    InsufficientPermissionsForShare = 201,
    
    InsufficientPermissionsForAddChild = 3088,
    InsufficientPermissionsForUpdateContent = 3089,
    InsufficientPermissionsUnknown = 3090,
    NodeNotFound = 3091,
    ParentNodeUnavailable = 3092,
    MissingFileData = 3093,
    MultipartUploadFileSizeLimitExceeded = 3094,
    InvalidNodeKind = 3095,
    InvalidNodeStateForUpdate = 3096,
    AuthenticationError = 3097,
    PreconditionFailed = 3104,
    TooManyRequests = 3105,

    MultipartUploadNotFound = 3106,
    MultipartUploadInvalidRequest = 3107,
    MultipartUploadCompletionMissingParts = 3108,
    MultipartUploadAlreadyCompleted = 3109,
    MultipartUploadAlreadyAborted = 3110,
    MultipartUploadExpired = 3111,
    MultipartUploadCompletionInProgress = 3112,
    MultipartUploadFailed = 3113,
      
    MultipartUploadUnknown = 3120,
  }

  /// <summary>
  /// Each value is a power of two, so statuses combine with bitwise OR. For example, Waiting |
  /// Retrying is 5. Values 64 and 128 are left unassigned.
  /// </summary>
  [System.Flags]
  public enum TransferStatus
  {
    None = 0,
    Waiting = 1,
    Processing = 2,
    Retrying = 4,
    MultipartUploadCompleting = 8,
    Completing = 16,
    Completed = 32,
    Canceled = 256,
    Errored = 512,
    Ignored = 1024,
    Skipped = 2048,
    IgnoredDueToPotentialConflictWithiOSUploads = 4096
  }
}
