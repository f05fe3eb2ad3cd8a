/*
 * Manages the local sync folder on macOS. It gives the folder a branded Finder icon, pins it to
 * Finder's sidebar favorites through the LaunchServices shared file list wrapped by
 * SharedFileList, and watches it for file system changes. A watcher built from the injected
 * factory feeds raw events into OnFileSystemEvent, which republishes matching ones through one
 * long-lived subject exposed as Changed. Starting the watch always tears down the previous watcher
 * first.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <inheritdoc />
    public class AppSyncFolder : BaseAppSyncFolder
    {
        private readonly ILogger _logger;
        private readonly IObservableFileSystemWatcherFactory _observableFileSystemWatcherFactory;
        /// <summary>
        /// Created once in the constructor and never replaced, so subscribers to Changed keep
        /// receiving events across watcher restarts.
        /// </summary>
        private readonly Subject<FileSystemEvent> _changedSubject;
        private IObservableFileSystemWatcher _observableFileSystemWatcher;
        /// <summary>
        /// Holds the subscription to the current watcher's Changed stream so StopWatchingForChanges
        /// can detach it before disposing the watcher.
        /// </summary>
        private IDisposable _fileSystemChangesSubscription;

        public AppSyncFolder(
            [NotNull] ICustomerInfo customerInfo,
            [NotNull] ICustomerSettings customerSettings,
            [NotNull] Mutable<IFilesSyncDatabase> filesSyncDatabase,
            [NotNull] INodeService nodeService,
            [NotNull] IExtendedFileAttributes extendedFileAttributes,
            [NotNull] IFilesSyncMetadata fileSyncMetadata,
            [NotNull] ILogger logger,
            [NotNull] IFileSystem fileSystem,
            [NotNull] IObservableFileSystemWatcherFactory observableFileSystemWatcherFactory,
            [NotNull] IAppInfo appInfo)
            : base(customerInfo, customerSettings, filesSyncDatabase, nodeService, extendedFileAttributes, fileSyncMetadata, logger, fileSystem, appInfo)
        {
            _logger = logger;
            _observableFileSystemWatcherFactory = observableFileSystemWatcherFactory;
            _changedSubject = new Subject<FileSystemEvent>();
        }

        public override IReadOnlyCollection<string> InvalidPaths => FileSystem.RestrictedUserPaths;

        public override IObservable<FileSystemEvent> Changed => _changedSubject;

        /// <summary>
        /// Returns the NSWorkspace result when the call completes. Any exception is logged and
        /// turns into false.
        /// </summary>
        public override bool SetBrandedIcon()
        {
            try
            {
                var iconImage = NSImage.ImageNamed("AD_Folder_Yosemite.icns");
                return NSWorkspace.SharedWorkspace.SetIconforFile(iconImage, Path, NSWorkspaceIconCreationOptions.NSExcludeQuickDrawElements);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set icon on sync folder.");
            }

            return false;
        }

        public override bool AddSyncFolderToFavorites()
        {
            // A null or empty Path returns false before the shared file list is touched.
            if (string.IsNullOrEmpty(Path))
            {
                return false;
            }

            NSUrl url = NSUrl.FromFilename(Path);

            return AddPathToSidebarFavorites(url);
        }

        /// <summary>
        /// Returns true whenever no exception is thrown. This includes the case where the URL was
        /// already in the list and nothing was inserted.
        /// </summary>
        private bool AddPathToSidebarFavorites(NSUrl url)
        {
            var success = false;

            var listRef = IntPtr.Zero;
            var itemRef = IntPtr.Zero;

            try
            {
                // Create a reference to the shared file list.
                listRef = SharedFileList.LSSharedFileListCreate(
                    IntPtr.Zero,
                    SharedFileList.SharedFileListIdentifier,
                    IntPtr.Zero);

                // Inserting only when no existing entry resolves to the same path keeps repeated
                // calls from adding duplicate sidebar entries.
                if (SharedFileList.DoesItemExistForURL(listRef, url) == false)
                {
                    // The before-first marker puts the folder at the top of the favorites. Passing
                    // zero for the display name and icon leaves LaunchServices to choose them.
                    itemRef = SharedFileList.LSSharedFileListInsertItemURL(
                        listRef,
                        SharedFileList.SharedFileListFirstItemPointer,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        url.Handle,
                        IntPtr.Zero,
                        IntPtr.Zero);
                }

                success = true;
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to add {0} to Finder's sidebar", url.Path);
            }
            finally
            {
                // The list reference is released on every path. The inserted item is released only
                // when the insert returned a reference, since the caller owns it.
                SharedFileList.CFRelease(listRef);
                if (itemRef != IntPtr.Zero)
                {
                    SharedFileList.CFRelease(itemRef);
                }
            }

            return success;
        }

        public override bool RemoveSyncFolderFromFavorites()
        {
            return false;
        }

        /// <summary>
        /// Reports the result of SharedFileList.RemoveItemForURL. Any exception thrown while
        /// creating the list is logged and yields false.
        /// </summary>
        private bool RemovePathFromSidebarFavorites(NSUrl url)
        {
            var success = false;

            var listRef = IntPtr.Zero;

            // Create a reference to the shared file list.
            try
            {
                listRef = SharedFileList.LSSharedFileListCreate(
                    IntPtr.Zero,
                    SharedFileList.SharedFileListIdentifier,
                    IntPtr.Zero);

                success = SharedFileList.RemoveItemForURL(listRef, url);
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to remove {0} from Finder's sidebar", url.Path);
            }
            finally
            {
                SharedFileList.CFRelease(listRef);
            }

            return success;
        }

        public override void StartWatchingForChanges()
        {
            // Disposing the old watcher and subscription first means repeated calls never leave
            // two watchers feeding the subject.
            StopWatchingForChanges();

            _observableFileSystemWatcher = _observableFileSystemWatcherFactory.CreateWatcher(Path);
            _fileSystemChangesSubscription = _observableFileSystemWatcher.Changed.Subscribe(OnFileSystemEvent);
            // When the watcher reports an error, the whole watch is rebuilt for the current Path
            // by re-entering this method.
            _observableFileSystemWatcher.Errored.Subscribe(_ => { StartWatchingForChanges(); });
        }

        public override void StopWatchingForChanges()
        {
            // The null-conditional calls let this run before any watch has been started.
            _fileSystemChangesSubscription?.Dispose();
            _observableFileSystemWatcher?.Dispose();
            _observableFileSystemWatcher = null;
        }

        private void OnFileSystemEvent(FileSystemEvent fileSystemEvent)
        {
            // Only events whose full path exactly equals the folder path are forwarded. For
            // example, with Path "/Volumes/Data/Cloud", an event for "/Volumes/Data/Cloud/a.txt"
            // is dropped.
            if (fileSystemEvent.FullPath == Path)
            {
                _changedSubject.OnNext(fileSystemEvent);
            }
        }
    }
}
