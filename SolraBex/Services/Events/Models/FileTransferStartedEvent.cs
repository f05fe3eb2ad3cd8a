/*
 * Marks the start of a file transfer and carries only the file path. The upload and download
 * subclasses add nothing but their type.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class FileTransferStartedEvent : IPerformanceEvent
    {
        public string FilePath { get; set; }
    }

    public class FileUploadStartedEvent : FileTransferStartedEvent
    { }

    public class FileDownloadStartedEvent : FileTransferStartedEvent
    { }
}
