namespace Amazon.CloudDrive.Services.FilesSync
{
    using System;
    using System.Runtime.InteropServices;
    using FileSystem;
    using FileSystem.Model;
    using Model;
    using global::NullGuard;
    using JetBrains.Annotations;
    using Serilog;

    /// <summary>
    /// Stores sync bookkeeping for a local item in one extended attribute, holding the node id,
    /// uuid and file identity.
    /// </summary>
    public class FilesSyncMetadata : IFilesSyncMetadata
    {
        /// <summary>
        /// Attribute name under which the serialized metadata is stored. Changing it orphans the
        /// attributes already written on disk.
        /// </summary>
        public const string AmazonDriveFileAttribute = "com.amazon.drive.sync";
        private readonly IExtendedFileAttributes _extendedFileAttributes;
        private readonly ISystemFileIdentifier _systemFileIdentifier;
        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;

        public FilesSyncMetadata(
            IExtendedFileAttributes extendedFileAttributes,
            ISystemFileIdentifier systemFileIdentifier,
            ILogger logger,
            IFileSystem fileSystem)
        {
            _extendedFileAttributes = extendedFileAttributes;
            _systemFileIdentifier = systemFileIdentifier;
            _logger = logger;
            _fileSystem = fileSystem;
        }

        public bool Set(FilesSyncRecord record)
        {
            try
            {
                return Set(record.LocalPath, record.NodeId, record.Uuid, record.TargetType);
            }
            catch (COMException)
            {
                return false;
            }
        }

        public bool Set(string localPath, [CanBeNull]string nodeId, [CanBeNull]string uuid, TargetType targetType)
        {
            if (localPath == null)
            {
                throw new ArgumentNullException(nameof(localPath));
            }

            // A missing file counts as success, so callers don't treat a vanished local item as a
            // failed write.
            if (!_fileSystem.Exists(localPath))
            {
                return true;
            }

            var systemFileId = _systemFileIdentifier.GetFileIdFromPath(targetType, localPath);

            var expectedMetadata = new FilesSyncRecordMetadata(
                nodeId: nodeId,
                uuid: uuid,
                fileId: systemFileId?.ToString() ?? localPath.ToHashString());

            var actualMetadata = Get(localPath);

            // A write happens only when the computed metadata differs from what is stored. This
            // avoids touching the attribute again when the file is unchanged.
            if (Equals(expectedMetadata, actualMetadata))
            {
                return true;
            }

            // Skip the write when only the incoming node id is missing and the stored uuid and
            // file id already match. The node id that is already stored is kept instead of being
            // cleared.
            if (actualMetadata.UuidAndFileIdMatch(expectedMetadata)
                && expectedMetadata.NodeId == null
                && actualMetadata.NodeId != null)
            {
                // Case
                //      Syncing with Amazon so this goes through AmazonDsyncDaemon -> FileQueue -> RemoteFileQueue

                // Note     With this case, we know that the uuid and fileId matches the expectedMetadata object. We're checking if
                //          only the nodeId is missing. If it is, we're leaving the already stored nodeId. This should be fine and 
                //          not affect anything since the nodeId is stored in the DB as well. Without having this, it is possible
                //          that multiple renames or MIME type changes would result in missing nodeIds because of the way rename/MIME
                //          type changes are handled with the CloudNodes being updated up front rather than coming from the API's
                //          response

                // Specific Scenario
                //      This can happen (and looking at logs, it did) as a result of an invalid file path exception
                // 
                //      Name being updated to "Gallery_20181204_151540.png"
                //      This was an example of a path name which had an emoji in the file name
                //      This led to the following two scenarios occurring
                //          1. Garbage values were being read (this was causing us to edit the wrong file names being read from disk as atrributes)
                //          2. When attempting to remove the temp file in the user's photos folder,
                //             we encountered an exception because the emojis contained in that file name were incorrect too

                return true;
            }

            return _extendedFileAttributes.SetAttribute(
                localPath,
                AmazonDriveFileAttribute,
                expectedMetadata.Serialize());
        }

        public FilesSyncRecordMetadata Get(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // A missing path reads as empty metadata instead of throwing.
            if (!_fileSystem.Exists(path))
            {
                return FilesSyncRecordMetadata.Empty;
            }

            try
            {
                var metadataString = _extendedFileAttributes.GetAttribute(path, AmazonDriveFileAttribute);

                if (string.IsNullOrEmpty(metadataString))
                {
                    return FilesSyncRecordMetadata.Empty;
                }

                var metadata = FilesSyncRecordMetadata.Deserialize(metadataString);

                var localFileSystemObject = _fileSystem.GetPath(path);

                // Stored metadata without a file id gets one from the file as it is now. A path
                // whose target type is None is reported as empty.
                if (string.IsNullOrEmpty(metadata.FileId))
                {
                    if (localFileSystemObject.TargetType == TargetType.Unknown)
                    {
                        return FilesSyncRecordMetadata.Empty;
                    }
                    
                    var systemFileId = _systemFileIdentifier.GetFileIdFromPath(localFileSystemObject.TargetType, path);

                    metadata = new FilesSyncRecordMetadata(
                        nodeId: metadata.NodeId,
                        uuid: metadata.Uuid,
                        fileId: systemFileId?.ToString() ?? path.ToHashString());
                }

                return metadata;
            }
            catch (Exception ex) when (ex.IsFilePermissionException())
            {
                return FilesSyncRecordMetadata.Empty;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Failed to read attribute.");

                // An attribute that can't be read or parsed is removed, so the next Set writes a
                // fresh one. A permission failure goes to the branch above instead and leaves the
                // attribute alone.
                Clear(path);

                return FilesSyncRecordMetadata.Empty;
            }
        }

        public bool ValidateFileId(FilesSyncRecordMetadata metadata, string path)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Empty metadata never matches a file.
            if (Equals(metadata, FilesSyncRecordMetadata.Empty))
            {
                return false;
            }

            var localFileSystemObject = _fileSystem.GetPath(path);

            var systemFileId = _systemFileIdentifier.GetFileIdFromPath(localFileSystemObject.TargetType, path);

            // Only a real system file id can match here. Unlike Set and Get, this makes no
            // fallback to the path hash, so metadata holding the hash form compares as not
            // matching.
            return metadata.FileId.Equals(systemFileId?.ToString());
        }

        public bool Clear(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return _extendedFileAttributes.RemoveAttribute(path, AmazonDriveFileAttribute);
        }
    }
}
