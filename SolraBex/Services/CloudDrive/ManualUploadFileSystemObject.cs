using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    /// <summary>
    /// A backup record seen as a local file or folder. Its cloud path keeps the upload root's own
    /// name: uploading /a/Pictures puts /a/Pictures/2020/x.jpg at {destination}/Pictures/2020/x.jpg.
    /// A record without an upload root is placed relative to the user's home folder.
    /// </summary>
    public class ManualUploadFileSystemObject : FileSystemObject
    {
        public ManualUploadFileSystemObject(UploadRecord record)
        {
            Record = record ?? throw new ArgumentNullException(nameof(record));
            Path = record.Path;
            TargetType = record.TargetType;
            Size = record.Size;
            CreatedDate = record.CreatedDate;
            ModifiedDate = record.ModifiedDate;
        }

        public UploadRecord Record { get; }

        /// <summary>The cloud folder the upload goes into; null means the root.</summary>
        public string DestinationNodeId => Record.DestinationNodeId;

        public override string GetCloudPath() => MakeCloudPath(Path);

        /// <summary>
        /// Null when the record is the upload root itself, which goes straight into the destination.
        /// </summary>
        [return: NullGuard.AllowNull]
        public override string GetCloudParentPath() =>
            Record.UploadRootPath != null && PathEx.IsSamePath(Record.UploadRootPath, Path) ? null : MakeCloudPath(ParentPath);

        private string MakeCloudPath(string path) => Record.UploadRootPath == null
            ? App.PathUtility.MakeRelativePath(Constants.UserDirectoryPath, path, true)
            : App.PathUtility.MakeRelativePath(Record.UploadRootPath, path, false);
    }
}
