/*
 * Holds one year's photo data for an owner as a mutable value type; only the constructor checks
 * the strings and list for null, so a default value or later setters can still leave them null.
 */
using Amazon.CloudDrive.Services.Photos.Model;
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.Photos
{
    public struct PhotoNodeMetadata
    {
        /// <summary>
        /// Chaining to this() zeroes every auto-property first, which the struct needs before the
        /// property setters below may run.
        /// </summary>
        public PhotoNodeMetadata(int year, string thumbnailPath, List<ThisDayPhotoInfo> photoCollection, string ownerId, int totalCount) : this()
        {
            if (thumbnailPath == null)
            {
                throw new ArgumentNullException(nameof(thumbnailPath), "[NullGuard] thumbnailPath is null.");
            }
            if (photoCollection == null)
            {
                throw new ArgumentNullException(nameof(photoCollection), "[NullGuard] photoCollection is null.");
            }
            if (ownerId == null)
            {
                throw new ArgumentNullException(nameof(ownerId), "[NullGuard] ownerId is null.");
            }
            Year = year;
            ThumbnailPath = thumbnailPath;
            // The list reference is kept, so copies of this struct share one list.
            PhotoCollection = photoCollection;
            OwnerId = ownerId;
            // Stored as given, not derived from PhotoCollection.Count.
            TotalCount = totalCount;
        }

        public int Year { get; set; }
        public string ThumbnailPath { get; set; }
        public List<ThisDayPhotoInfo> PhotoCollection { get; set; }
        public string OwnerId { get; set; }
        public int TotalCount { get; set; }
    }
}
