/*
 * Turns an album's cover records into one to three Cover objects, each given a layout slot from
 * how many records there are. CreateCovers picks the slots, and every factory builds its Cover
 * through the private constructor, which derives ExpectedPath from the node id and slot.
 * ThumbnailPath starts unset and is left for callers to assign.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Database.CloudDrive;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Photos;

public class Cover
{
    private Cover(string nodeId, [CanBeNull] string ownerId, CoverType coverType)
    {
        NodeId = nodeId;
        OwnerId = ownerId;
        CoverType = coverType;

        // The slot name is appended as text, so node id abc as a Left cover gives abcLeft.jpeg
        // under Constants.ThumbnailPath, and one node in different slots maps to different files.
        ExpectedPath = Path.Combine(Constants.ThumbnailPath, nodeId + coverType + ".jpeg");
    }

    [CanBeNull]
    public string OwnerId { get; }

    public string NodeId { get; }

    /// <summary>
    /// This is what the path is expected to be, but because it is not passed
    /// through the image service, there is no guarantee that the expected
    /// file not actually have a UID prepended to it
    /// </summary>
    public string ExpectedPath { get; }

    public CoverType CoverType { get; }

    /// <summary>
    /// Unlike the other properties this one is settable, and no method of Cover assigns it.
    /// </summary>
    public string ThumbnailPath { get; set; }

    /// <summary>
    /// Two records become Left and Right, and three become Left, TopRight and BottomRight in array
    /// order; more than three throw, so callers must cap the list.
    /// </summary>
    public static Cover[] CreateCovers(NodeCoverRecord[] coverRecords) =>
        coverRecords switch
        {
            null => throw new ArgumentNullException(nameof(coverRecords)),
            { Length: 0 } => Array.Empty<Cover>(),
            { Length: 1 } => new[] { AsSingle(coverRecords[0]) },
            { Length: 2 } => new[] { AsLeft(coverRecords[0]), AsRight(coverRecords[1]) },
            { Length: 3 } => new[]
            {
                AsLeft(coverRecords[0]),
                AsTopRight(coverRecords[1]),
                AsBottomRight(coverRecords[2])
            },
            var badLen => throw new ArgumentOutOfRangeException($"Invalid cover length: {badLen.Length}")
        };

    /// <summary>
    /// Has no node or owner and takes the Single slot, standing for an album with nothing to show.
    /// </summary>
    public static Cover AsEmptyAlbum() => new(string.Empty, string.Empty, CoverType.Single);

    public static Cover AsSingle(NodeCoverRecord coverRecord) => AsType(coverRecord, CoverType.Single);

    public static Cover AsLeft(NodeCoverRecord coverRecord) => AsType(coverRecord, CoverType.Left);

    public static Cover AsRight(NodeCoverRecord coverRecord) => AsType(coverRecord, CoverType.Right);

    public static Cover AsTopRight(NodeCoverRecord coverRecord) => AsType(coverRecord, CoverType.TopRight);

    public static Cover AsBottomRight(NodeCoverRecord coverRecord) => AsType(coverRecord, CoverType.BottomRight);

    /// <summary>
    /// A null coverRecord throws here when its properties are read.
    /// </summary>
    private static Cover AsType(NodeCoverRecord coverRecord, CoverType type) => new(coverRecord.CoverNodeId, coverRecord.OwnerId, type);
}
