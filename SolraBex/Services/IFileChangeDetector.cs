/*
 * Compares a stored record with a file system object and an optional system file identifier, and
 * returns a ChangeIndicator.
 */
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// The in modifier makes the detector contravariant, so a detector for a base record type can
    /// be used where one for a derived type is required.
    /// </summary>
    public interface IFileChangeDetector<in TRecord> where TRecord : IRecord
    {
        ChangeIndicator DetectChanges(TRecord record, IFileSystemObject fso, [CanBeNull] SystemFileIdentifier systemFileIdentifier = null);
    }
}
