/*
 * Photo node id, year and thumbnail path. thumbnailPath defaults to an empty string, and null
 * arguments throw, yet every property stays publicly settable afterwards.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;

    public class ThisDayPhotoInfo
    {
        public ThisDayPhotoInfo(string nodeId, int year, string thumbnailPath = "")
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));
            if (thumbnailPath == null) throw new ArgumentNullException(nameof(thumbnailPath));

            NodeId = nodeId;
            Year = year;
            ThumbnailPath = thumbnailPath;
        }

        public string NodeId { get; set; }

        public int Year { get; set; }

        public string ThumbnailPath { get; set; }
    }
}
