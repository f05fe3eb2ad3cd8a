/*
 * Immutable album record whose five values are fixed at construction.
 */
using System;
using Amazon.CloudDrive.Services.Photos;

namespace Amazon.CloudDrive.UI
{
    public sealed class AlbumMetadata
    {
        /// <summary>
        /// Throws ArgumentNullException for a null nodeId, title or covers. childrenCount and
        /// dateCreated are stored as given, with no range check.
        /// </summary>
        public AlbumMetadata(string nodeId, string title, int childrenCount, Cover[] covers, DateTimeOffset dateCreated)
        {
            this.NodeID = nodeId ?? throw new ArgumentNullException(nameof(nodeId));
            this.Title = title ?? throw new ArgumentNullException(nameof(title));
            this.ChildrenCount = childrenCount;
            this.Covers = covers ?? throw new ArgumentNullException(nameof(covers));
            this.DateCreated = dateCreated;
        }

        public string NodeID { get; }
        public string Title { get; }
        public int ChildrenCount { get; }
        public Cover[] Covers { get; }
        public DateTimeOffset DateCreated { get; }
    }
}
