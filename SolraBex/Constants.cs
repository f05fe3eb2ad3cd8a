/*
 * Holds the application's shared fixed values: names, remote configuration URL templates, local
 * HTTP status codes, size and time units, per-user storage paths, OS version thresholds and Win32
 * system error codes. Most members are compile-time constants. The rest are static readonly fields
 * that the type initializer fills once, in declaration order, and later paths build on earlier
 * ones. The only logic is a lazily created UTF-8 encoding and a helper that pulls a system error
 * code out of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Foundation;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive
{
	/// <summary>
	/// Const members are compiled into every caller's own code, so a caller sees a changed value
	/// here only after it is rebuilt; static readonly fields are read at run time instead.
	/// </summary>
	public static class Constants
	{
		#region Application

		public const string AppName = "Amazon Photos";
		public const string SyncAppName = "Amazon Drive";
		public const string BackupAppName = "Amazon Backup";
		/// <summary>
		/// The path fields below spell this folder name as a literal rather than referencing this
		/// constant, so renaming the storage folder means changing both places.
		/// </summary>
		public const string AppNameForLocalStorage = "SolraBex";
		/// <summary>
		/// DefaultDragDropDestination below repeats this text as a literal instead of referencing
		/// this constant.
		/// </summary>
		public const string DefaultFolderDragDrop = "Amazon Photos Desktop";
		public const string PackageName = "com.amazon.clouddrive.mac";
		public const string InternalDeviceName = "CloudDriveMac";
		public const string InternalDeviceMinDotNetKey = "CloudDriveMacDotNet";
		public const string InstallerBundleIdentifier = "com.amazon.clouddrive.mac.installer";
		/// <summary>
		/// Format string with two placeholders, {0} and {1}, filled by string.Format.
		/// </summary>
		public const string ReleaseNotesUrlFormat = "https://cdn.example/mac/releasenotes/release_notes_{0}.html?currentAppVersion={1}";
		public const string BuildType = "";
		public const string InternalAppName = "CloudDriveDesktop";
		/// <summary>
		/// The path fields below use literal "Logs" and "Crashes" segments rather than these
		/// constants.
		/// </summary>
		public const string LogsFolder = "Logs";
		public const string CrashesFolder = "Crashes";

		#endregion

		#region Remote Configuration

		/// <summary>
		/// Templates in this region whose names end in Format take one argument substituted for
		/// {0}, and the others are complete URLs.
		/// </summary>
		public const string DeprecationS3UrlFormat = "https://cdn.example/config/{0}.deprecated";
		public const string ConfigUrlFormat = "https://cdn.example/config/{0}.config";
		public const string ConfigAllUrl = "https://cdn.example/config/all.config";
		public const string FeedbackCampaignUrl = "https://cdn.example/config/feedback-campaign.config";
		public const string KillAllUrl = "https://cdn.example/kill/all.kill";
		public const string KillThisVersionUrlFormat = "https://cdn.example/kill/{0}.kill";
		public const string ServiceAvailabilityUrl = "https://cdn.example/kill/service.unavailable";
		public const string UpdateUrlFormat = "https://cdn.example/update/{0}.update";
		/// <summary>
		/// Contains no placeholder, so string.Format returns it unchanged whatever argument is
		/// passed.
		/// </summary>
		public const string MinSupportedUrlFormat = "https://cdn.example/update/min-supported.update";

		#endregion

		/// <summary>
		/// Two placeholders joined by an underscore, with a fixed .jpeg extension; for example, the
		/// arguments "a1" and 256 give "a1_256.jpeg".
		/// </summary>
		public const string DefaultThumbnailFormat = "{0}_{1}.jpeg";

		/// <summary>
		/// Backing field for UTF8NoBOM. It is volatile so that a reader on another thread sees the
		/// reference the getter published rather than a stale null.
		/// </summary>
		private static volatile Encoding _utf8NoBom;

		#region Http

		/// <summary>
		/// Casting an int to HttpStatusCode is allowed even for values the enum does not define.
		/// These local codes therefore share the type of server statuses while sitting outside the
		/// standard 100–599 range.
		/// </summary>
		public const HttpStatusCode LocalHttpFailure = (HttpStatusCode)700;
		public const HttpStatusCode LocalServerReturnedNoContent = (HttpStatusCode)701;
		public const HttpStatusCode LocalNoNetworkDetected = (HttpStatusCode)702;
		public const HttpStatusCode LocalRequestTimeout = (HttpStatusCode)708;
		public const HttpStatusCode LocalProxySwitchError = (HttpStatusCode)709;
		/// <summary>
		/// Unlike the local codes above, 429 is a standard server status.
		/// </summary>
		public const HttpStatusCode TooManyRequests = (HttpStatusCode)429;
		public const string AmazonRequestIdHeaderName = "x-amzn-RequestId";
		public const string AmazonRequestIdAltHeaderName = "x-amz-request-id";

		#endregion

		public const string CloudDriveDesktopPropertyOwner = "CloudDriveDesktop";
		public const string ForceColdBootNodePropertyKey = "forceColdBoot";
		public const string NodeReuploadRequestedPropertyKey = "reupload";
		public const string DownloadTempFileExtension = ".sync";
		public const string StubInstallerUrl = "https://cdn.example/mac/AmazonPhotosInstallerApp.zip";
		public const string SettingsEndpoint = "https://cdn.example";
		public const string CrashType = "Managed";

		#region Sizes

		/// <summary>
		/// Binary units: each step multiplies by 1024, so OneGigaByte is 1024 × 1024 × 1024 =
		/// 1073741824. They are declared long because OneTeraByte and MaxBytesForMediumSizeFile
		/// exceed int's maximum of 2147483647.
		/// </summary>
		public const long OneByte = 1L;
		public const long OneKiloByte = 1024L;
		public const long OneMegaByte = 1048576L;
		public const long OneGigaByte = 1073741824L;
		public const long OneTeraByte = 1099511627776L;
		/// <summary>
		/// 50 × OneMegaByte = 52428800 bytes.
		/// </summary>
		public const long MinBytesForMediumSizeFile = 52428800L;
		/// <summary>
		/// 5 × OneGigaByte = 5368709120 bytes, so together with the bound above the medium range
		/// spans 50 MiB to 5 GiB.
		/// </summary>
		public const long MaxBytesForMediumSizeFile = 5368709120L;

		#endregion

		#region Times

		/// <summary>
		/// Durations are counted in seconds: OneHour is 60 × 60 = 3600 and OneDay is 24 × 3600 =
		/// 86400. They are plain ints, so an API that expects milliseconds needs them multiplied by
		/// 1000.
		/// </summary>
		public const int OneSecond = 1;
		public const int OneMinute = 60;
		public const int OneHour = 3600;
		public const int OneDay = 86400;

		#endregion

		public const int MaxFolderNameLength = 280;

		#region Service Plans

		/// <summary>
		/// Opaque plan identifiers compared as whole strings; each trial plan has its own
		/// identifier, separate from its non-trial counterpart.
		/// </summary>
		public const string ServicePlanPrimeBenefit = "CDSPB00001";
		public const string ServicePlanUnlimitedEverythingPlan = "CDSPUS0002";
		public const string ServicePlanUnlimitedEverythingTrialPlan = "CDSPUS0000";
		public const string ServicePlanUnlimitedPhotosPlan = "CDSPUS0003";
		public const string ServicePlanUnlimitedPhotosTrialPlan = "CDSPUS0001";

		#endregion

		public const string CloudDirectorySeperatorString = "/";
		/// <summary>
		/// Pairs by name with CrashFrequencyMaxCrashesWindow below, a five-minute span.
		/// </summary>
		public const int CrashFrequencyMaxCrashes = 10;
		/// <summary>
		/// U+001B is the escape control character and "\r" is a carriage return; these are the
		/// characters a key equivalent uses for the Escape and Return keys.
		/// </summary>
		public const string EscapeKeyEquivalent = "\u001B";
		public const string ReturnKeyEquivalent = "\r";
		/// <summary>
		/// macOS user defaults key that holds the system appearance setting.
		/// </summary>
		public const string MenuBarThemeKey = "AppleInterfaceStyle";
		public const string DarkThemeName = "dark";
		/// <summary>
		/// Includes the leading dot, which matches the form Path.GetExtension returns.
		/// </summary>
		public const string HeicFileExtension = ".heic";

		#region Xray

		public const string XraySnippetName = "snippetName";
		public const string XrayEventName = "snp.xray";
		public const string XrayDomain = "com.amazon.photos";
		public const string XraySource = "app.desktop";
		public const string XrayProduct = "photos.core";

		#endregion

		#region Customer Feedback

		public const string EUCustomerFeedbackDomain = "feedback-eu.example";
		public const string FECustomerFeedbackDomain = "feedback-fe.example";
		public const string CNCustomerFeedbackDomain = "feedback-cn.example";
		public const string USCustomerFeedbackDomain = "feedback-us.example";

		#endregion

		#region Photos Library

		/// <summary>
		/// Folder names inside a photo library package. The trailing slash on PhotosEditedSubpath
		/// keeps it a directory prefix when another segment is appended to it.
		/// </summary>
		public const string PhotosMastersFolder = "Masters";
		public const string PhotosOriginalsFolder = "Originals";
		public const string PhotosEditedSubpath = "resources/media/version/";

		#endregion

		public const string AutoSaveDefaultFolder = "Backup";
		public const string CloudPathAmazonPhotosIdentifier = "Amazon Photos";
		/// <summary>
		/// Separator with a space on each side, so joining the segments "A" and "B" gives "A &gt;
		/// B".
		/// </summary>
		public const string CloudPathSeparator = " > ";
		public const string ManualUploadDefaultScheduleId = "ManualUpload";
		/// <summary>
		/// hh and tt give a 12-hour clock with the culture's AM/PM designator, so 14:05 formats its
		/// time part as 02:05 followed by the afternoon designator.
		/// </summary>
		public const string DateTimeDisplayFormat = "MM/dd/yyyy hh:mm tt";
		public const string UploadStrategyWeighed = "weighed";
		public const string UploadStrategySmallFileSize = "small-large";
		public const string UserAgent = "Mozilla/5.0 (Linux; Android 4.4; Nexus 5 Build/_BuildID_) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/30.0.0.0 Mobile Safari/537.36";

		/// <summary>
		/// Lazily builds a UTF-8 encoding that writes no byte-order mark and throws on invalid
		/// bytes instead of substituting replacement characters.
		/// </summary>
		public static Encoding UTF8NoBOM
		{
			get
			{
				if (_utf8NoBom == null)
				{
					// The first argument, false, suppresses the preamble; the second, true, turns
					// on throwOnInvalidBytes.
					var encoding = new UTF8Encoding(false, true);
					// The fence makes sure the encoding is fully built before its reference
					// becomes visible through the volatile field. Two racing threads may each
					// build one; the later write wins, and both instances behave the same.
					Thread.MemoryBarrier();
					_utf8NoBom = encoding;
				}
				return _utf8NoBom;
			}
		}

		/// <summary>
		/// Holds the same text as DefaultFolderDragDrop, wrapped in a one-element array.
		/// </summary>
		public static readonly string[] DefaultDragDropDestination = new string[] { "Amazon Photos Desktop" };

		#region Paths

		/// <summary>
		/// Static readonly fields are initialized in textual order when the class is first used,
		/// and each later path builds on an earlier one. Moving a field above one it depends on
		/// would pass a null to Path.Combine and make the type initializer fail.
		/// </summary>
		public static readonly string UserDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		/// <summary>
		/// Resolves to Library/Application Support/SolraBex under the user's home folder;
		/// Path.Combine inserts the platform separator between the segments.
		/// </summary>
		public static readonly string LocalStoragePath = Path.Combine(UserDirectoryPath, "Library", "Application Support", "SolraBex");
		public static readonly string LogsPath = Path.Combine(UserDirectoryPath, "Library", "Logs", "SolraBex");
		/// <summary>
		/// Nests inside LogsPath, and BacktraceReportsPath and CrashFrequencyPath below nest inside
		/// this folder in turn.
		/// </summary>
		public static readonly string CrashLogsPath = Path.Combine(LogsPath, "Crashes");
		/// <summary>
		/// Same folder as LocalStoragePath, so databases and other application-support files share
		/// one directory.
		/// </summary>
		public static readonly string DatabaseStoragePath = LocalStoragePath;
		public static readonly string ThumbnailPath = Path.Combine(LocalStoragePath, "Thumbnails");
		public static readonly string ThisDayThumbnailPath = Path.Combine(ThumbnailPath, "Thisday");
		public static readonly string ScriptsPath = Path.Combine(UserDirectoryPath, "Library", "Application Scripts", "SolraBex");
		/// <summary>
		/// Points at the system's DiagnosticReports folder rather than at a folder the app owns.
		/// </summary>
		public static readonly string NativeCrashLogsPath = Path.Combine(UserDirectoryPath, "Library", "Logs", "DiagnosticReports");
		/// <summary>
		/// A file name prefix, not a path, even though it sits in this region.
		/// </summary>
		public static readonly string InstallerNativeCrashFilePrefix = "Amazon Drive Installer";

		#endregion

		#region OS Versions

		/// <summary>
		/// Each threshold has three components, and System.Version compares them component by
		/// component, so 10.15.0 ranks below 11.0.0.
		/// </summary>
		public static readonly Version ElCapitan = new Version(10, 11, 0);
		public static readonly Version Sierra = new Version(10, 12, 0);
		public static readonly Version HighSierra = new Version(10, 13, 0);
		public static readonly Version Mojave = new Version(10, 14, 0);
		public static readonly Version Catalina = new Version(10, 15, 0);
		public static readonly Version BigSur = new Version(11, 0, 0);

		#endregion

		/// <summary>
		/// Both paths sit under CrashLogsPath and rely on it having been initialized earlier in the
		/// class.
		/// </summary>
		public static readonly string BacktraceReportsPath = Path.Combine(CrashLogsPath, "Backtrace");
		public static readonly string CrashFrequencyPath = Path.Combine(CrashLogsPath, "crash-frequency");
		public static readonly string[] ReleaseNotesLanuageCodes = new string[] { "de", "en", "es", "fr", "it", "ja" };
		/// <summary>
		/// Characters a cloud folder name may not contain: forward slash, backslash, double quote
		/// and single quote. As a char array it can be passed straight to string.IndexOfAny.
		/// </summary>
		public static readonly char[] InvalidCloudDriveFolderNameCharacters = new char[] { '/', '\\', '"', '\'' };
		public static readonly TimeSpan CrashFrequencyMaxCrashesWindow = TimeSpan.FromMinutes(5d);
		/// <summary>
		/// Created once during type initialization and shared by every caller.
		/// </summary>
		public static readonly NSString ClosePopoverCalloutEvent = new NSString("closeCalloutPopover");

		/// <summary>
		/// Each element is one combination of ChangeIndicator flags joined with bitwise OR. The
		/// quick-scan set holds four combinations: three of two flags each and one single flag.
		/// </summary>
		public static readonly IEnumerable<ChangeIndicator> DefaultQuickScanChangeIndicatorCombinations = new ChangeIndicator[]
		{
			ChangeIndicator.Size | ChangeIndicator.ModifiedDate,
			ChangeIndicator.Size | ChangeIndicator.DeviceNumber,
			ChangeIndicator.ModifiedDate | ChangeIndicator.FileNumber,
			ChangeIndicator.SystemFileIdentifier
		};

		/// <summary>
		/// Two entries, Size and ModifiedDate, each a single flag on its own rather than a
		/// combination.
		/// </summary>
		public static readonly IEnumerable<ChangeIndicator> DefaultDeepScanChangeIndicatorCombinations = new ChangeIndicator[]
		{
			ChangeIndicator.Size,
			ChangeIndicator.ModifiedDate
		};

		/// <summary>
		/// Well-known Win32 error code values, listed in no numeric order.
		/// </summary>
		public static class SystemErrorCodes
		{
			public const int ERROR_ACCESS_DENIED = 5;
			public const int ERROR_ADAP_HDW_ERR = 57;
			public const int ERROR_ALREADY_ASSIGNED = 85;
			public const int ERROR_ALREADY_EXISTS = 183;
			public const int ERROR_ARENA_TRASHED = 7;
			public const int ERROR_ATOMIC_LOCKS_NOT_SUPPORTED = 174;
			public const int ERROR_AUTODATASEG_EXCEEDS_64k = 199;
			public const int ERROR_BAD_ARGUMENTS = 160;
			public const int ERROR_BAD_COMMAND = 22;
			public const int ERROR_BAD_DEV_TYPE = 66;
			public const int ERROR_BAD_DRIVER_LEVEL = 119;
			public const int ERROR_BAD_ENVIRONMENT = 10;
			public const int ERROR_BAD_EXE_FORMAT = 193;
			public const int ERROR_BAD_FILE_TYPE = 222;
			public const int ERROR_BAD_FORMAT = 11;
			public const int ERROR_BAD_LENGTH = 24;
			public const int ERROR_BAD_NET_NAME = 67;
			public const int ERROR_BAD_NET_RESP = 58;
			public const int ERROR_BAD_NETPATH = 53;
			public const int ERROR_BAD_PATHNAME = 161;
			public const int ERROR_BAD_PIPE = 230;
			public const int ERROR_BAD_REM_ADAP = 60;
			public const int ERROR_BAD_THREADID_ADDR = 159;
			public const int ERROR_BAD_UNIT = 20;
			public const int ERROR_BROKEN_PIPE = 109;
			public const int ERROR_BUFFER_OVERFLOW = 111;
			public const int ERROR_BUSY_DRIVE = 142;
			public const int ERROR_BUSY = 170;
			public const int ERROR_CALL_NOT_IMPLEMENTED = 120;
			public const int ERROR_CANCEL_VIOLATION = 173;
			public const int ERROR_CANNOT_COPY = 266;
			public const int ERROR_CANNOT_MAKE = 82;
			public const int ERROR_CHECKOUT_REQUIRED = 221;
			public const int ERROR_CHILD_NOT_COMPLETE = 129;
			public const int ERROR_CRC = 23;
			public const int ERROR_CURRENT_DIRECTORY = 16;
			public const int ERROR_DELETE_PENDING = 303;
			public const int ERROR_DEV_NOT_EXIST = 55;
			public const int ERROR_DIR_NOT_EMPTY = 145;
			public const int ERROR_DIR_NOT_ROOT = 144;
			public const int ERROR_DIRECT_ACCESS_HANDLE = 130;
			public const int ERROR_DIRECTORY = 267;
			public const int ERROR_DISCARDED = 157;
			public const int ERROR_DISK_CHANGE = 107;
			public const int ERROR_DISK_FULL = 112;
			public const int ERROR_DISK_TOO_FRAGMENTED = 302;
			public const int ERROR_DRIVE_LOCKED = 108;
			public const int ERROR_DUP_NAME = 52;
			public const int ERROR_DYNLINK_FROM_INVALID_RING = 196;
			public const int ERROR_EA_FILE_CORRUPT = 276;
			public const int ERROR_EA_LIST_INCONSISTENT = 255;
			public const int ERROR_EA_TABLE_FULL = 277;
			public const int ERROR_EAS_DIDNT_FIT = 275;
			public const int ERROR_EAS_NOT_SUPPORTED = 282;
			public const int ERROR_ENVVAR_NOT_FOUND = 203;
			public const int ERROR_EXCL_SEM_ALREADY_OWNED = 101;
			public const int ERROR_EXE_CANNOT_MODIFY_SIGNED_BINARY = 217;
			public const int ERROR_EXE_CANNOT_MODIFY_STRONG_SIGNED_BINARY = 218;
			public const int ERROR_EXE_MACHINE_TYPE_MISMATCH = 216;
			public const int ERROR_EXE_MARKED_INVALID = 192;
			public const int ERROR_FAIL_I24 = 83;
			public const int ERROR_FAIL_NOACTION_REBOOT = 350;
			public const int ERROR_FAIL_RESTART = 352;
			public const int ERROR_FAIL_SHUTDOWN = 351;
			public const int ERROR_FILE_CHECKED_OUT = 220;
			public const int ERROR_FILE_EXISTS = 80;
			public const int ERROR_FILE_NOT_FOUND = 2;
			public const int ERROR_FILE_TOO_LARGE = 223;
			public const int ERROR_FILENAME_EXCED_RANGE = 206;
			public const int ERROR_FILE_CANNOT_BE_ACCESSED = 1920;
			public const int ERROR_FORMS_AUTH_REQUIRED = 224;
			public const int ERROR_GEN_FAILURE = 31;
			public const int ERROR_HANDLE_DISK_FULL = 39;
			public const int ERROR_HANDLE_EOF = 38;
			public const int ERROR_IMAGE_SUBSYSTEM_NOT_PRESENT = 308;
			public const int ERROR_INCOMPATIBLE_WITH_GLOBAL_SHORT_NAME_REGISTRY_SETTING = 304;
			public const int ERROR_INFLOOP_IN_RELOC_CHAIN = 202;
			public const int ERROR_INSUFFICIENT_BUFFER = 122;
			public const int ERROR_INVALID_ACCESS = 12;
			public const int ERROR_INVALID_ADDRESS = 487;
			public const int ERROR_INVALID_AT_INTERRUPT_TIME = 104;
			public const int ERROR_INVALID_BLOCK = 9;
			public const int ERROR_INVALID_CATEGORY = 117;
			public const int ERROR_INVALID_DATA = 13;
			public const int ERROR_INVALID_DRIVE = 15;
			public const int ERROR_INVALID_EA_HANDLE = 278;
			public const int ERROR_INVALID_EA_NAME = 254;
			public const int ERROR_INVALID_EVENT_COUNT = 151;
			public const int ERROR_INVALID_EXE_SIGNATURE = 191;
			public const int ERROR_INVALID_FLAG_NUMBER = 186;
			public const int ERROR_INVALID_FUNCTION = 1;
			public const int ERROR_INVALID_HANDLE = 6;
			public const int ERROR_INVALID_LEVEL = 124;
			public const int ERROR_INVALID_LIST_FORMAT = 153;
			public const int ERROR_INVALID_LOCK_RANGE = 307;
			public const int ERROR_INVALID_MINALLOCSIZE = 195;
			public const int ERROR_INVALID_MODULETYPE = 190;
			public const int ERROR_INVALID_NAME = 123;
			public const int ERROR_INVALID_OPLOCK_PROTOCOL = 301;
			public const int ERROR_INVALID_ORDINAL = 182;
			public const int ERROR_INVALID_PARAMETER = 87;
			public const int ERROR_INVALID_PASSWORD = 86;
			public const int ERROR_INVALID_SEGDPL = 198;
			public const int ERROR_INVALID_SEGMENT_NUMBER = 180;
			public const int ERROR_INVALID_SIGNAL_NUMBER = 209;
			public const int ERROR_INVALID_STACKSEG = 189;
			public const int ERROR_INVALID_STARTING_CODESEG = 188;
			public const int ERROR_INVALID_TARGET_HANDLE = 114;
			public const int ERROR_INVALID_VERIFY_SWITCH = 118;
			public const int ERROR_IOPL_NOT_ENABLED = 197;
			public const int ERROR_IS_JOIN_PATH = 147;
			public const int ERROR_IS_JOIN_TARGET = 133;
			public const int ERROR_IS_JOINED = 134;
			public const int ERROR_IS_SUBST_PATH = 146;
			public const int ERROR_IS_SUBST_TARGET = 149;
			public const int ERROR_IS_SUBSTED = 135;
			public const int ERROR_ITERATED_DATA_EXCEEDS_64k = 194;
			public const int ERROR_JOIN_TO_JOIN = 138;
			public const int ERROR_JOIN_TO_SUBST = 140;
			public const int ERROR_LABEL_TOO_LONG = 154;
			public const int ERROR_LOCK_FAILED = 167;
			public const int ERROR_LOCK_VIOLATION = 33;
			public const int ERROR_LOCKED = 212;
			public const int ERROR_MAX_SESSIONS_REACHED = 353;
			public const int ERROR_MAX_THRDS_REACHED = 164;
			public const int ERROR_META_EXPANSION_TOO_LONG = 208;
			public const int ERROR_MOD_NOT_FOUND = 126;
			public const int ERROR_MORE_DATA = 234;
			public const int ERROR_MR_MID_NOT_FOUND = 317;
			public const int ERROR_NEGATIVE_SEEK = 131;
			public const int ERROR_NESTING_NOT_ALLOWED = 215;
			public const int ERROR_NET_WRITE_FAULT = 88;
			public const int ERROR_NETNAME_DELETED = 64;
			public const int ERROR_NETWORK_ACCESS_DENIED = 65;
			public const int ERROR_NETWORK_BUSY = 54;
			public const int ERROR_NO_DATA = 232;
			public const int ERROR_NO_MORE_FILES = 18;
			public const int ERROR_NO_MORE_ITEMS = 259;
			public const int ERROR_NO_MORE_SEARCH_HANDLES = 113;
			public const int ERROR_NO_PROC_SLOTS = 89;
			public const int ERROR_NO_SIGNAL_SENT = 205;
			public const int ERROR_NO_SPOOL_SPACE = 62;
			public const int ERROR_NO_VOLUME_LABEL = 125;
			public const int ERROR_NOT_DOS_DISK = 26;
			public const int ERROR_NOT_ENOUGH_MEMORY = 8;
			public const int ERROR_NOT_JOINED = 136;
			public const int ERROR_NOT_LOCKED = 158;
			public const int ERROR_NOT_OWNER = 288;
			public const int ERROR_NOT_READY = 21;
			public const int ERROR_NOT_SAME_DEVICE = 17;
			public const int ERROR_NOT_SUBSTED = 137;
			public const int ERROR_NOT_SUPPORTED = 50;
			public const int ERROR_NOTIFICATION_GUID_ALREADY_DEFINED = 309;
			public const int ERROR_OPEN_FAILED = 110;
			public const int ERROR_OPLOCK_NOT_GRANTED = 300;
			public const int ERROR_OUT_OF_PAPER = 28;
			public const int ERROR_OUT_OF_STRUCTURES = 84;
			public const int ERROR_OUTOFMEMORY = 14;
			public const int ERROR_PARTIAL_COPY = 299;
			public const int ERROR_PATH_BUSY = 148;
			public const int ERROR_PATH_NOT_FOUND = 3;
			public const int ERROR_PIPE_BUSY = 231;
			public const int ERROR_PIPE_LOCAL = 229;
			public const int ERROR_PIPE_NOT_CONNECTED = 233;
			public const int ERROR_PRINT_CANCELLED = 63;
			public const int ERROR_PRINTQ_FULL = 61;
			public const int ERROR_PROC_NOT_FOUND = 127;
			public const int ERROR_PROCESS_MODE_ALREADY_BACKGROUND = 402;
			public const int ERROR_PROCESS_MODE_NOT_BACKGROUND = 403;
			public const int ERROR_READ_FAULT = 30;
			public const int ERROR_REDIR_PAUSED = 72;
			public const int ERROR_RELOC_CHAIN_XEEDS_SEGLIM = 201;
			public const int ERROR_REM_NOT_LIST = 51;
			public const int ERROR_REQ_NOT_ACCEP = 71;
			public const int ERROR_RING2_STACK_IN_USE = 207;
			public const int ERROR_RING2SEG_MUST_BE_MOVABLE = 200;
			public const int ERROR_SAME_DRIVE = 143;
			public const int ERROR_SCOPE_NOT_FOUND = 318;
			public const int ERROR_SECTOR_NOT_FOUND = 27;
			public const int ERROR_SECURITY_STREAM_IS_INCONSISTENT = 306;
			public const int ERROR_SEEK_ON_DEVICE = 132;
			public const int ERROR_SEEK = 25;
			public const int ERROR_SEM_IS_SET = 102;
			public const int ERROR_SEM_NOT_FOUND = 187;
			public const int ERROR_SEM_OWNER_DIED = 105;
			public const int ERROR_SEM_TIMEOUT = 121;
			public const int ERROR_SEM_USER_LIMIT = 106;
			public const int ERROR_SHARING_BUFFER_EXCEEDED = 36;
			public const int ERROR_SHARING_PAUSED = 70;
			public const int ERROR_SHARING_VIOLATION = 32;
			public const int ERROR_SHORT_NAMES_NOT_ENABLED_ON_VOLUME = 305;
			public const int ERROR_SIGNAL_PENDING = 162;
			public const int ERROR_SIGNAL_REFUSED = 156;
			public const int ERROR_SUBST_TO_JOIN = 141;
			public const int ERROR_SUBST_TO_SUBST = 139;
			public const int ERROR_SUCCESS = 0;
			public const int ERROR_SYSTEM_TRACE = 150;
			public const int ERROR_THREAD_1_INACTIVE = 210;
			public const int ERROR_THREAD_MODE_ALREADY_BACKGROUND = 400;
			public const int ERROR_THREAD_MODE_NOT_BACKGROUND = 401;
			public const int ERROR_TOO_MANY_CMDS = 56;
			public const int ERROR_TOO_MANY_MODULES = 214;
			public const int ERROR_TOO_MANY_MUXWAITERS = 152;
			public const int ERROR_TOO_MANY_NAMES = 68;
			public const int ERROR_TOO_MANY_OPEN_FILES = 4;
			public const int ERROR_TOO_MANY_POSTS = 298;
			public const int ERROR_TOO_MANY_SEM_REQUESTS = 103;
			public const int ERROR_TOO_MANY_SEMAPHORES = 100;
			public const int ERROR_TOO_MANY_SESS = 69;
			public const int ERROR_TOO_MANY_TCBS = 155;
			public const int ERROR_UNEXP_NET_ERR = 59;
			public const int ERROR_VC_DISCONNECTED = 240;
			public const int ERROR_VIRUS_DELETED = 226;
			public const int ERROR_VIRUS_INFECTED = 225;
			public const int ERROR_WAIT_NO_CHILDREN = 128;
			public const int ERROR_WRITE_FAULT = 29;
			public const int ERROR_WRITE_PROTECT = 19;
			public const int ERROR_WRONG_DISK = 34;
			public const int WAIT_TIMEOUT = 258;
			public const int ERROR_LOGON_FAILURE = 1326;
			public const int ERROR_CANCELED = 1223;

			/// <summary>
			/// GetHRForException returns the exception's HRESULT, and masking with 0xFFFF keeps its
			/// low 16 bits, which is the Win32 code when the HRESULT wraps one; for example,
			/// 0x80070005 gives 5, ERROR_ACCESS_DENIED. The facility bits are not checked, so
			/// 0x80131500 gives 0x1500 (5376), which matches none of these constants.
			/// </summary>
			public static int GetSystemErrorCodeFromException(Exception exc)
			{
				return Marshal.GetHRForException(exc) & 0xFFFF;
			}
		}

		/// <summary>
		/// Each value is a four-character Apple Event keyword code.
		/// </summary>
		public static class AppleEvents
		{
			public const string keyAEPropData = "prdt";
			public const string keyAELaunchedAsLogInItem = "lgit";
			public const string keyAELaunchedAsServiceItem = "svit";
		}

		public static class FileOperationErrorCodes
		{
			/// <summary>
			/// Shares the value 124 with SystemErrorCodes.ERROR_INVALID_LEVEL, so the number alone
			/// does not tell which set a code came from.
			/// </summary>
			public const int DE_INVALIDFILES = 124;
		}

		/// <summary>
		/// The values rise with the percentile, from P50 up to P999.
		/// </summary>
		public static class LibrarySizesByPercentile
		{
			public const int P50 = 2688;
			public const int P90 = 33284;
			public const int P99 = 157255;
			public const int P999 = 553382;
		}
	}
}
