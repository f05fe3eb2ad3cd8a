using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Photos
{
    /// <summary>
    /// Thumbnail paths are handled here for fetching, checking and deleting; album covers are
    /// looked up by album node id.
    /// </summary>
    public interface IThumbnailService
    {
        Cover[] GetAlbumCovers(string albumNodeId);

        /// <summary>
        /// ownerId may be null. Unlike GetThumbnail, this returns no path.
        /// </summary>
        Task GetSmartCroppedThumbnail(string nodeId, [CanBeNull] string ownerId, double viewBoxWidth,
            double viewBoxHeight, string thumbnailPath = null);

        /// <summary>
        /// Gets a thumbnail image for an arbitrary CloudDrive node.
        /// Only will work for thumbnails that request a size/crop that is present in the official list of thumbnail types.
        /// </summary>
        Task<string> GetThumbnail(string nodeId, [CanBeNull] string ownerId, string viewBox, string cropOffset = null,
            string cropSize = null, string thumbnailPath = null);

        bool IsThumbnailValid(string thumbnailPath);

        int DeleteThumbnails(IEnumerable<string> thumbnailPaths);

        /// <summary>
        /// Queued paths are acted on by FlushPathsForDeletion, so add paths first and flush after.
        /// </summary>
        void AddPathForDeletion(string path);

        void FlushPathsForDeletion();
    }
}
