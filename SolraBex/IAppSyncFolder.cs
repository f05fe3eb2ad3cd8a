/*
 * Manages the local sync folder. It reports status, path and invalid paths, tests whether a path
 * is the folder or lies inside it, and validates drive and customer. Create accepts a null path
 * and returns Task<bool>. Changed carries FileSystemEvent values and is paired with
 * StartWatchingForChanges and StopWatchingForChanges.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    public interface IAppSyncFolder
    {
        SyncStatus Status { get; }

        string Path { get; }

        IReadOnlyCollection<string> InvalidPaths { get; }

        bool IsSyncFolder(string path);

        bool IsInSyncFolder(string path);

        bool ValidateDrive(string path);

        bool ValidateCustomer(string path);

        Task<bool> Create([CanBeNull] string path);

        bool ExistsAndValid();
        bool Exists();
        bool BelongsToAuthenticatedCustomer();
        bool SetBrandedIcon();

        IObservable<FileSystemEvent> Changed { get; }

        void StartWatchingForChanges();

        void StopWatchingForChanges();

        bool RemoveSyncFolderFromFavorites();
    }
}
