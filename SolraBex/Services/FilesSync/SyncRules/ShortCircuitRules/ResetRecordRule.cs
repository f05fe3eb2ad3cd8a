using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.ShortCircuitRules
{
	/// <summary>
	/// Applies to both local and cloud passes, so one rule can clear a record whichever scan
	/// surfaced it.
	/// </summary>
	[NullGuard(ValidationFlags.Arguments | ValidationFlags.ReturnValues)]
	public class ResetRecordRule : ILocalRule, ICloudRule
	{
		private readonly IAppSettings _appSettings;
		private readonly IFilesSyncDatabase _filesSyncDatabase;
		private readonly IFileSystem _fileSystem;
		private readonly IFolderScannerService _folderScannerService;
		private readonly IFileScannerService _fileScannerService;
		private readonly ICloudDriveScannerService _cloudScannerService;
		private readonly ILogger _logger;

		public ResetRecordRule(IAppSettings appSettings, IFilesSyncDatabase filesSyncDatabase, IFileSystem fileSystem, IFolderScannerService folderScannerService, IFileScannerService fileScannerService, ICloudDriveScannerService cloudScannerService, ILogger logger)
		{
			_appSettings = appSettings;
			_filesSyncDatabase = filesSyncDatabase;
			_fileSystem = fileSystem;
			_folderScannerService = folderScannerService;
			_fileScannerService = fileScannerService;
			_cloudScannerService = cloudScannerService;
			_logger = logger;
		}

		/// <summary>
		/// Each rule must be able to come up with an operation.
		/// </summary>
		/// <param name="cloudNode">May be null for local only rules</param>
		/// <param name="lastSyncNode">May be null if can not find last sync state</param>
		/// <param name="fileSyncRecord">May be null for brand new cloud or local nodes</param>
		public Operation GetOperation([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord)
		{
			// A new operation is built on every call, so the node and record values are never
			// shared between evaluations.
			return new ResetRecordOperation(_filesSyncDatabase, _fileSystem, _folderScannerService, _fileScannerService, _cloudScannerService, _logger)
			{
				CloudNode = cloudNode,
				LastSyncNode = lastSyncNode,
				FileRecord = fileSyncRecord
			};
		}

		/// <summary>
		/// Each rule determines if it actually applies
		/// </summary>
		/// <param name="cloudNode">May be null for local only rules</param>
		/// <param name="fileSyncRecord">May be null for brand new cloud or local nodes</param>
		public Task<bool> IsMatch([CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken)
		{
			// Without a record there is no retry count to compare, so brand new nodes never match.
			if (fileSyncRecord == null)
			{
				return Task.FromResult(false);
			}

			// Only events that come from the database are considered; scanner events for the same
			// record never trigger a reset.
			if (syncEvent.EventSource != EventSource.Database)
			{
				return Task.FromResult(false);
			}

			// Inclusive comparison: with a limit of 3, a record with 3 retries is reset, while 2
			// is not.
			return Task.FromResult(fileSyncRecord.Retries >= _appSettings.MaxRetriesBeforeSyncRecordReset);
		}
	}
}
