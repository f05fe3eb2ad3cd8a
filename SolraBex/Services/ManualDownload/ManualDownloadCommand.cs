/*
 * Restores one recorded cloud node to a local path, handling it by node kind. Folders are created
 * locally and stamped with the record's times. For files, an existing file of the same size and
 * matching hash is skipped, a differing one raises a conflict, and otherwise the node is
 * downloaded through the parallel download manager into a temporary file, timestamped, and moved
 * to its destination. A photo with a live video child gets the video downloaded as a sibling file,
 * and the video is moved into place before the image.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualDownload
{
	[ExcludeFromCodeCoverage]
	public class ManualDownloadCommand
	{
		private readonly IAppSettings _appSettings;
		private readonly ILogger _logger;
		private readonly IFileSystem _fileSystem;
		private readonly INodeService _nodeService;
		private readonly ParallelDownloadManager _downloadManager;

		/// <summary>
		/// Shared by all instances; supplies the random jitter for the optional delay before each
		/// file download.
		/// </summary>
		private static readonly Random R = new Random();

		public ManualDownloadCommand(
			IAppSettings appSettings,
			ILogger logger,
			IFileSystem fileSystem,
			INodeService nodeService,
			ParallelDownloadManager downloadManager)
		{
			if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
			if (logger == null) throw new ArgumentNullException(nameof(logger));
			if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
			if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
			if (downloadManager == null) throw new ArgumentNullException(nameof(downloadManager));

			_appSettings = appSettings;
			_logger = logger;
			_fileSystem = fileSystem;
			_nodeService = nodeService;
			_downloadManager = downloadManager;
		}

		/// <summary>
		/// Cancellation is checked before any disk work, and an unknown node kind yields Errored
		/// instead of throwing.
		/// </summary>
		public async Task<TransferStatus> Execute([NotNull]DownloadRecord record, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (record == null) throw new ArgumentNullException(nameof(record));

			cancellationToken.ThrowIfCancellationRequested();

			switch (record.NodeKind)
			{
				case "FOLDER":
				case "VISUAL_COLLECTION":
					return DownloadFolder(record);
				case "FILE":
					return await DownloadFile(record, cancellationToken).ConfigureAwait(false);
				default:
					return TransferStatus.Errored;
			}
		}

		private TransferStatus DownloadFolder(DownloadRecord record)
		{
			// Guards direct callers, since Execute only routes the two folder kinds here.
			if (record.NodeKind != "FOLDER" && record.NodeKind != "VISUAL_COLLECTION")
				throw new ArgumentException("record should be equal to FOLDER|VISUAL_COLLECTION but was " + record.NodeKind);

			var folderInfo = new DirectoryInfo(record.Path);
			// An existing folder is left untouched, including its timestamps.
			if (folderInfo.Exists) return TransferStatus.Ignored;

			folderInfo.Create();

			try
			{
				// Each timestamp is set in its own try, so a failure on one is only logged and
				// does not stop the others or fail the folder.
				folderInfo.CreationTimeUtc = record.CreatedDate.UtcDateTime;
			}
			catch (Exception ex)
			{
				_logger.Information(ex, "failed to write creation time ({time}) to {path}", record.CreatedDate, record.Path);
			}

			try
			{
				folderInfo.LastWriteTimeUtc = record.ModifiedDate.UtcDateTime;
			}
			catch (Exception ex)
			{
				_logger.Information(ex, "failed to write modified time ({time}) to {path}", record.ModifiedDate, record.Path);
			}

			try
			{
				folderInfo.LastAccessTimeUtc = DateTime.UtcNow;
			}
			catch (Exception ex)
			{
				_logger.Information(ex, "failed to write last access time ({time}) to {path}", DateTime.UtcNow, record.Path);
			}

			// DirectoryInfo caches its state from the first Exists read, so without Refresh the
			// check below would still report false after Create.
			folderInfo.Refresh();

			return folderInfo.Exists ? TransferStatus.Completed : TransferStatus.Retrying;
		}

		/// <summary>
		/// The stream is hashed only when the size already matches, so files that cannot match are
		/// never read; the hash string is compared with the record's Md5 ignoring letter case.
		/// </summary>
		private bool DoesExactFileAlreadyExistOnDisk(FileInfo fileInfo, DownloadRecord record, CancellationToken cancellationToken)
		{
			if (!fileInfo.Exists || fileInfo.Length != record.Size) return false;

			// Sharing ReadWrite and Delete lets other processes keep using the file while it is
			// hashed.
			using (var stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				var sw = Stopwatch.StartNew();
				var localMd5 = stream.ToHashString(cancellationToken);
				sw.Stop();
				_logger.Information("MD5 completed in {Elapsed:F0}s for {Path} - {MD5}", sw.Elapsed.TotalSeconds, fileInfo.FullName, localMd5);
				return string.Equals(localMd5, record.Md5, StringComparison.OrdinalIgnoreCase);
			}
		}

		private async Task<TransferStatus> DownloadFile(DownloadRecord record, CancellationToken cancellationToken = default(CancellationToken))
		{
			Require.AreEqual(record.NodeKind, "FILE", nameof(record));

			cancellationToken.ThrowIfCancellationRequested();

			var fileNodeFileInfo = new FileInfo(record.Path);
			if (DoesExactFileAlreadyExistOnDisk(fileNodeFileInfo, record, cancellationToken))
			{
				return TransferStatus.Ignored;
			}

			// A same-named file that differs in size or hash is never overwritten.
			if (fileNodeFileInfo.Exists)
				throw new FileConflictException();

			if (fileNodeFileInfo.Directory != null && !fileNodeFileInfo.Directory.Exists)
				fileNodeFileInfo.Directory.Create();

			// Random.Next excludes its upper bound, so a setting of 5 waits 5 to 9 seconds; the
			// wait also ends early on cancellation.
			if (_appSettings.DownloadDelayInSeconds > 0)
				await Task.Delay(TimeSpan.FromSeconds(R.Next(_appSettings.DownloadDelayInSeconds, _appSettings.DownloadDelayInSeconds * 2)), cancellationToken).ConfigureAwait(false);

			cancellationToken.ThrowIfCancellationRequested();

			var fileNode = await _nodeService.GetNode(
				record.NodeId,
				NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

			// Only HEIC and JPEG nodes can carry a live video, so other nodes skip this second
			// lookup.
			if (fileNode.ChildAssetTypeInfo == null && IsLivePhotoCandidate(fileNode))
			{
				// We somehow have the image in our database but not the associated data in our db...
				// get the image from the network.
				fileNode = await _nodeService.GetNode(
					record.NodeId,
					NodeSource.Network).ConfigureAwait(false);
			}

			if (fileNode.ChildAssetTypeInfo?.Any(childInfo => childInfo.AssetType == "LIVE_VIDEO") == true)
			{
				// download LIVE_VIDEO as a separate file first...
				var assetNodeChildren = await _nodeService.GetChildren(
					record.NodeId,
					"ASSET",
					"AVAILABLE",
					NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);

				// Uses the first LIVE_VIDEO asset if several exist.
				var liveVideoAssetNode = assetNodeChildren.FirstOrDefault(c => c.AssetProperties.AssetType == "LIVE_VIDEO");
				if (liveVideoAssetNode == null)
					throw new AssetNodeMissingException("Missing expected child 'LIVE_VIDEO' asset node for node '" + fileNode.NodeId + "'");

				// The video goes beside the image, named by GetLocalName plus the asset's
				// extension, for example directory photos, local name IMG_1 and extension mov give
				// photos/IMG_1.mov.
				var liveVideoFileInfo = new FileInfo($"{fileNodeFileInfo.DirectoryName}{Path.DirectorySeparatorChar}{liveVideoAssetNode.GetLocalName()}.{liveVideoAssetNode.ContentProperties.Extension}");

				// Both files are downloaded to temporary locations before either is moved, so a
				// failed image download leaves no video at the destination.
				var assetResult = await this.DownloadFileCore(liveVideoAssetNode, liveVideoFileInfo, cancellationToken).ConfigureAwait(false);
				if (assetResult.Success)
				{
					var imageResult = await this.DownloadFileCore(fileNode, fileNodeFileInfo, cancellationToken).ConfigureAwait(false);
					if (imageResult.Success)
					{
						// If the image move raises a conflict, the already moved video is deleted
						// and the exception rethrown; if it only returns false, the video stays
						// and the result is Retrying.
						if (TryMoveTempFileCore(assetResult, record))
						{
							// if the move fails, don't remove the video file...
							try
							{
								if (TryMoveTempFileCore(imageResult, record))
								{
									return TransferStatus.Completed;
								}
							}
							catch (FileConflictException)
							{
								CleanUp(assetResult.DestinationInfo);
								throw;
							}
						}
					}
					else
					{
						CleanUp(assetResult.TemporaryInfo);
					}
				}
			}
			else
			{
				var imageResult = await DownloadFileCore(fileNode, fileNodeFileInfo, cancellationToken).ConfigureAwait(false);
				if (imageResult.Success)
				{
					if (TryMoveTempFileCore(imageResult, record))
					{
						return TransferStatus.Completed;
					}
				}
			}

			// Reached when any download or move fails, so the record can be tried again.
			return TransferStatus.Retrying;
		}

		/// <summary>
		/// The manager's DestinationFile is treated as the temporary download, paired with the
		/// intended final path; a null result or a missing file gives Failure.
		/// </summary>
		private async Task<DownloadResult> DownloadFileCore(Node node, FileInfo destinationFileInfo, CancellationToken cancellationToken)
		{
			var info = await _downloadManager.Download(node, destinationFileInfo, cancellationToken).ConfigureAwait(false);
			if (info?.DestinationFile.Exists != true)
			{
				return DownloadResult.Failure;
			}

			cancellationToken.ThrowIfCancellationRequested();

			return new DownloadResult(info.DestinationFile, destinationFileInfo);
		}

		private bool TryMoveTempFileCore(DownloadResult result, DownloadRecord record)
		{
			// The destination is checked again just before moving, because it may have appeared
			// during the download; the temporary file is deleted before the conflict is raised.
			if (result.DestinationInfo.Exists)
			{
				CleanUp(result.TemporaryInfo);
				throw new FileConflictException();
			}

			// Times are set on the temporary file before it is moved to the destination.
			TimeStampFileInfo(result.TemporaryInfo, record);

			_fileSystem.Move(result.TemporaryInfo.FullName, result.DestinationInfo.FullName);

			// Refresh updates the cached state, so the Exists returned below reflects the move.
			result.DestinationInfo.Refresh();

			// Deletes the temporary file if it is still present after the move.
			CleanUp(result.TemporaryInfo);

			return result.DestinationInfo.Exists;
		}

		/// <summary>
		/// Each path goes through TryDelete; params lets callers pass a single file.
		/// </summary>
		private void CleanUp(params FileInfo[] fileInfos)
		{
			foreach (var fileInfo in fileInfos)
			{
				_fileSystem.TryDelete(fileInfo.FullName);
			}
		}

		/// <summary>
		/// Content type decides whether a missing child list is worth a network refetch.
		/// </summary>
		private static bool IsLivePhotoCandidate(Node node)
		{
			return node.ContentProperties.ContentType == "image/heic"
				|| node.ContentProperties.ContentType == "image/jpeg";
		}

		/// <summary>
		/// Same per-timestamp handling as for folders: each failure is logged and the remaining
		/// timestamps are still attempted.
		/// </summary>
		private void TimeStampFileInfo(FileInfo fileInfo, DownloadRecord record)
		{
			try
			{
				fileInfo.CreationTimeUtc = record.CreatedDate.UtcDateTime;
			}
			catch (Exception ex)
			{
				_logger.Information(ex, $"failed to write creation time ({record.CreatedDate}) to {fileInfo.FullName}");
			}

			try
			{
				fileInfo.LastWriteTimeUtc = record.ModifiedDate.UtcDateTime;
			}
			catch (Exception ex)
			{
				_logger.Information(ex, $"failed to write modified time ({record.ModifiedDate}) to {fileInfo.FullName}");
			}

			try
			{
				fileInfo.LastAccessTimeUtc = DateTime.UtcNow;
			}
			catch (Exception ex)
			{
				_logger.Information(ex, $"failed to write last access time ({DateTime.UtcNow}) to {fileInfo.FullName}");
			}
		}
	}
}
