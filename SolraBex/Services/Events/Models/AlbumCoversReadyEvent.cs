/*
 * Immutable event carrying an album node id and its covers.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    using System.Linq;
    using Services.Photos;
    using Helpers;

    public class AlbumCoversReadyEvent : ICloudDriveEvent
    {
        public AlbumCoversReadyEvent(string albumNodeId, Cover[] covers)
        {
            AlbumNodeId = albumNodeId;
            Covers = covers;
        }

        public AlbumCoversReadyEvent(string albumNodeId, Cover cover)
        {
            AlbumNodeId = albumNodeId;
            // Routes the single cover through FromSingle so that Covers is an array whichever
            // constructor is used.
            Covers = cover.FromSingle().ToArray();
        }

        public string AlbumNodeId { get; }
        public Cover[] Covers { get; }
    }
}
