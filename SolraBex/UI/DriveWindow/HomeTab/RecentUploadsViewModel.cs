/*
 * Keeps the home tab's newest-first list of recent photo uploads and the commands that act on it.
 * Refresh fetches up to the configured maximum of recent photo nodes, prepends on the main thread
 * those newer than the current head, and retries thumbnails that are still loading. The list is
 * created with that same maximum as its limit. When items leave the list, their thumbnail files
 * are queued with the thumbnail service for deletion, and Dispose flushes that queue. The
 * collection is shared with the binding layer under _recentUploadsLock so it can be changed off
 * the UI thread.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using BackupConfigurationMode = Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews.BackupConfigurationMode;

namespace Amazon.CloudDrive.UI.DriveWindow.HomeTab
{
    public sealed class RecentUploadsViewModel : ReactiveLiteObject
    {
        private readonly IThumbnailService _thumbnailService;
        private readonly INodeService _nodeService;
        private readonly LaunchCloudDriveLinkCommand _launchLinkCommand;

        /// <summary>
        /// Used both as the fetch count in Refresh and as the list's limit.
        /// </summary>
        private readonly int _maxThumbnails;

        /// <summary>
        /// Registered with the binding operations for the collection and also taken in Refresh, so
        /// list changes and binding reads use one lock.
        /// </summary>
        private readonly object _recentUploadsLock;
        /// <summary>
        /// Refresh gate: a call that arrives while another refresh runs returns at once instead of
        /// waiting.
        /// </summary>
        private long _refreshLock;

        public RecentUploadsViewModel(
            [NotNull] IThumbnailService thumbnailService,
            [NotNull] IBindingOperations bindingOperations,
            [NotNull] IAppSettings appSettings,
            [NotNull] LaunchCloudDriveLinkCommand launchLinkCommand,
            [NotNull] IEventService eventService,
            [NotNull] INodeService nodeService,
            [NotNull] IFolderManager folderManager)
        {
            if (thumbnailService == null)
            {
                throw new ArgumentNullException(nameof(thumbnailService));
            }

            if (bindingOperations == null)
            {
                throw new ArgumentNullException(nameof(bindingOperations));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (launchLinkCommand == null)
            {
                throw new ArgumentNullException(nameof(launchLinkCommand));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }

            if (folderManager == null)
            {
                throw new ArgumentNullException(nameof(folderManager));
            }

            _recentUploadsLock = new object();

            _thumbnailService = thumbnailService;
            _nodeService = nodeService;
            _launchLinkCommand = launchLinkCommand;

            _maxThumbnails = appSettings.HomeTabRecentUploadMaxThumbnailCount;

            RecentUploads = new LimitedObservableLinkedList<RecentUpload>(_maxThumbnails);
            RecentUploads.CollectionChanged += OnCollectionChanged;
            OpenInWebCommand = new DelegateCommand(o => { OpenInWeb((RecentUpload) o); });
            ViewRecentPhotosCommand = new DelegateCommand(o => { HomeTabExtensions.OpenHomeTabLink(_launchLinkCommand, CloudDriveLink.PrimePhotos, "ViewAll", Pivots.HomeTabEvent.Recents); });
            BrowseAndBackupCommand = new DelegateCommand(o =>
            {
                eventService.ExecuteHomeTabIntent(
                    new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                    {
                        BackupConfigurationMode = BackupConfigurationMode.Create,
                        InitialPath = folderManager.GetFolderPath(FolderType.Pictures),
                        CanChangeSource = true,
                        CanChangeDestination = true
                    }), Pivots.HomeTabEvent.Browse);
            });

            // Synchronization is registered through InvokeOnMainThread so that the registration
            // happens on the UI thread.
            InvokeOnMainThread(() => bindingOperations.EnableCollectionSynchronization(RecentUploads, _recentUploadsLock));
        }

        public LimitedObservableLinkedList<RecentUpload> RecentUploads { get; }

        public ICommand OpenInWebCommand { get; }

        public ICommand ViewRecentPhotosCommand { get; }

        public ICommand BrowseAndBackupCommand { get; }

        /// <summary>
        /// The list's head is its newest item, so this is the latest upload time, or
        /// DateTimeOffset.MinValue when the list is empty.
        /// </summary>
        public DateTimeOffset LastUploadTime => RecentUploads.First?.Value?.UploadTime ?? DateTimeOffset.MinValue;

        public void ForceLastUploadTimeRequery()
        {
            RaisePropertyChanged(nameof(LastUploadTime));
        }

        public async Task Refresh(bool isColdBooting = false)
        {
            if (!Interlock.TryLock(ref _refreshLock))
            {
                return;
            }

            try
            {
                bool hasNewRecentUploads = false;
                // Only a cold boot with nothing shown reads nodes from the local database; every
                // other refresh asks the network.
                bool hasEmptyList = isColdBooting && RecentUploads.Count == 0;
                var mostRecentPhotoNodes = await _nodeService.GetMostRecentPhotoNodes(
                    _maxThumbnails, hasEmptyList ? NodeSource.Database : NodeSource.Network).ConfigureAwait(false);
                lock (_recentUploadsLock)
                {
                    InvokeOnMainThread(() =>
                    {
                        // Nodes are visited oldest first and each accepted one is added at the
                        // head, so the newest ends up first. Example: with the head at time T,
                        // fetched nodes at T-1, at T with the head's own id, and at T+1 yield one
                        // addition, the T+1 node. A different node at exactly T would also be
                        // added.
                        foreach (Node node in mostRecentPhotoNodes.OrderBy(n => n.CreatedDate))
                        {
                            if (RecentUploads.Count == 0 || (node.CreatedDate >= RecentUploads.First.Value.UploadTime && node.NodeId != RecentUploads.First.Value.NodeId))
                            {
                                hasNewRecentUploads = true;
                                var recentUpload = new RecentUpload(node.NodeId, node.CreatedBy, node.CreatedDate, _thumbnailService);
                                // Thumbnail loading starts before insertion; the tile shows as
                                // loading until its image arrives.
                                recentUpload.LoadThumbnail();
                                RecentUploads.AddFirst(recentUpload, false);
                            }
                        }
                    });

                    // Retry failed thumbnail downloads
                    foreach (var recentUpload in RecentUploads.Where(ru => ru.IsLoading))
                    {
                        // A tile whose load is still in flight ignores this call because of its
                        // own load gate.
                        recentUpload.LoadThumbnail();
                    }
                }

                if (hasNewRecentUploads)
                {
                    // A change notification for the whole collection property is raised only when
                    // something was added.
                    RaisePropertyChanged(nameof(RecentUploads));
                }

                // LastUploadTime is computed, so it is announced again on every refresh that
                // reaches this point, even with no additions.
                ForceLastUploadTimeRequery();
            }
            finally
            {
                Interlock.Unlock(ref _refreshLock);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Only removals are handled: each removed tile with an image path has that file
                // queued for deletion, and tiles that never got an image are skipped.
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems.Count > 0)
                    {
                        foreach (RecentUpload recentUpload in e.OldItems)
                        {
                            string imageSource = recentUpload.ImageSource;
                            if (!string.IsNullOrEmpty(imageSource))
                            {
                                _thumbnailService.AddPathForDeletion(imageSource);
                            }
                        }
                    }
                    break;
            }
        }

        private void OpenInWeb(RecentUpload recentUpload)
        {
            // Tiles still loading do not open a link.
            if (recentUpload.IsLoading)
            {
                return;
            }

            HomeTabExtensions.OpenHomeTabLink(_launchLinkCommand, CloudDriveLink.GetPrimePhotosLinkForFile(recentUpload.NodeId), "View", Pivots.HomeTabEvent.Recents);
        }

        protected override void Dispose(bool dispose)
        {
            RecentUploads.CollectionChanged -= OnCollectionChanged;
            // Queued thumbnail deletions are flushed on a background task, with faults observed
            // rather than thrown.
            Task.Run(() => _thumbnailService.FlushPathsForDeletion()).ObserveFaults();
        }
    }
}
