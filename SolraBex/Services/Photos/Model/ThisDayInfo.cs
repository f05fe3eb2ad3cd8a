/*
 * Holds a calendar day, a month, a year range and the photo metadata of the matching photos.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;
    using System.Collections.Generic;

    public sealed class ThisDayInfo
    {
        public ThisDayInfo(int day, int month, int startYear, int endYear, List<PhotoNodeMetadata> photoMetadatas)
        {
            if (photoMetadatas == null) throw new ArgumentNullException(nameof(photoMetadatas));

            Day = day;
            Month = month;
            StartYear = startYear;
            EndYear = endYear;
            PhotoMetadatas = photoMetadatas;
        }

        public int Day { get; }

        public int Month { get; }

        public int StartYear { get; }

        public int EndYear { get; }

        public List<PhotoNodeMetadata> PhotoMetadatas { get; }

        /// <summary>
        /// Each read creates a new Random and picks one photo's thumbnail. With an empty list,
        /// Next(0) returns 0 and the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public string RandomizedThisDayThumbnail => PhotoMetadatas[new Random().Next(PhotoMetadatas.Count)].ThumbnailPath;
    }
}
