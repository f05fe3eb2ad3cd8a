/*
 * Represents one recently uploaded photo as a thumbnail tile, holding the node id, a display label
 * for the uploading client and the upload time, and setting ImageSource once a thumbnail file is
 * usable. LoadThumbnail first reuses a valid file at the node's default path; otherwise it
 * downloads the file on a background task. The _loadLock gate makes overlapping calls return at
 * once. IsLoading starts true and turns false once an image is set or a synchronous failure
 * occurs, so callers can retry tiles that are still loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.HomeTab
{
    public sealed class RecentUpload : ReactiveLiteObject
    {
        public const int ViewBoxWidth = 150;
        public const int ViewBoxHeight = 150;
        /// <summary>
        /// Passed both to the path builder and to the thumbnail request, so the cached file and the
        /// downloaded one share a path.
        /// </summary>
        private const string ThumbnailViewBox = "450,450";

        private readonly IThumbnailService _thumbnailService;

        private string _imageSource;
        private bool _isLoading;

        /// <summary>
        /// Gate for LoadThumbnail while a load is in flight; the cached, synchronous-failure and
        /// download paths each release it.
        /// </summary>
        private long _loadLock;

        public RecentUpload(
            [NotNull] string nodeId,
            [NotNull] string createdBy,
            DateTimeOffset uploadTime,
            [NotNull] IThumbnailService thumbnailService)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            if (createdBy == null)
            {
                throw new ArgumentNullException(nameof(createdBy));
            }

            if (thumbnailService == null)
            {
                throw new ArgumentNullException(nameof(thumbnailService));
            }

            _isLoading = true;
            NodeId = nodeId;
            Creator = GetCreatorString(createdBy);
            UploadTime = uploadTime;
            _thumbnailService = thumbnailService;
        }

        public string NodeId { get; }

        public string Creator { get; }

        public DateTimeOffset UploadTime { get; }

        public string ImageSource
        {
            get => _imageSource;
            private set => RaiseAndSetIfChanged(ref _imageSource, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public void LoadThumbnail()
        {
            if (!Interlock.TryLock(ref _loadLock))
            {
                return;
            }

            try
            {
                string thumbnailPath = ThumbnailWorker.CreateDefaultPath(NodeId, ThumbnailViewBox);
                if (_thumbnailService.IsThumbnailValid(thumbnailPath))
                {
                    ImageSource = thumbnailPath;
                    IsLoading = false;
                    Interlock.Unlock(ref _loadLock);
                    return;
                }

                // The download runs off the calling thread, so LoadThumbnail returns right away
                // and ImageSource updates later through change notification.
                Task.Run(async () =>
                {
                    await TryDownloadThumbnail(thumbnailPath).ContinueWith(t =>
                    {
                        // Download errors are only logged; IsLoading stays true, so a later
                        // LoadThumbnail call can retry.
                        if (t.Exception != null)
                        {
                            App.Logger.Error(t.Exception, $"Failed to download thumbnail for {NodeId} to path {thumbnailPath}");
                        }

                        Interlock.Unlock(ref _loadLock);
                    });
                });
            }
            catch (Exception ex)
            {
                IsLoading = false;
                Interlock.Unlock(ref _loadLock);
                App.Logger.Error(ex, $"Failed to load recents view thumbnail for '{NodeId}'");
            }
        }

        private async Task TryDownloadThumbnail(string thumbnailPath)
        {
            await _thumbnailService
                .GetThumbnail(NodeId, null, viewBox: ThumbnailViewBox, thumbnailPath: thumbnailPath)
                .ConfigureAwait(false);
            // If the service returns without producing a valid file, the tile stays in the loading
            // state instead of showing a broken image.
            if (_thumbnailService.IsThumbnailValid(thumbnailPath))
            {
                ImageSource = thumbnailPath;
                IsLoading = false;
            }

            Interlock.Unlock(ref _loadLock);
        }

        /// <summary>
        /// Matches by substring, case-insensitively, in the order desktop, web, ios, android. For
        /// example, "WebAndroid" yields the web label, and a value that matches none of them yields
        /// the unknown label.
        /// </summary>
        private static string GetCreatorString(string createdBy)
        {
            if (createdBy.IndexOf("desktop", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Strings.clouddrive_desktop_hometab_creatordesktop;
            }

            if (createdBy.IndexOf("web", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Strings.clouddrive_desktop_hometab_creatorweb;
            }

            if (createdBy.IndexOf("ios", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Strings.clouddrive_desktop_hometab_creatorios;
            }

            if (createdBy.IndexOf("android", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Strings.clouddrive_desktop_hometab_creatorandroid;
            }

            return Strings.clouddrive_desktop_hometab_creatorunknown;
        }

        /// <summary>
        /// Compares r2 to r1, which reverses the natural order: an upload later than another sorts
        /// before it, giving newest first.
        /// </summary>
        public static IComparer<RecentUpload> DefaultComparer { get; } = new ExpressionComparer<RecentUpload>((r1, r2) =>
            r2.UploadTime.CompareTo(r1.UploadTime));
    }
}
