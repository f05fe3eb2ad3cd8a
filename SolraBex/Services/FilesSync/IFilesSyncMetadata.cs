/*
 * Reads, writes, validates and clears sync metadata stored per local path. Set accepts either a
 * whole record or its parts, where the node id and uuid may be null. ValidateFileId checks
 * metadata against a path.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Autofac;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFilesSyncMetadata
    {
        bool Set(FilesSyncRecord record);
        bool Set(string localPath, [CanBeNull] string nodeId, [CanBeNull] string uuid, TargetType targetType);
        FilesSyncRecordMetadata Get(string path);
        bool ValidateFileId(FilesSyncRecordMetadata metadata, string path);
        bool Clear(string path);
    }
}
