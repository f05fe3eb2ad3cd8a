/*
 * Binds ParallelDownloadManager's generic Download to concrete event types, so callers pick a
 * normal download or a sync download by method name. Both variants raise the same started and
 * progress events and differ only in the completion event type passed as the third type argument.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public static class ParallelDownloadManagerExtensions
    {
        public static Task<DownloadInfo> Download(this ParallelDownloadManager downloadManager, Node node,
            FileInfo destinationFile, CancellationToken cancellationToken)
        {
            return downloadManager.Download<FileDownloadStartedEvent, FileDownloadProgressEvent, FileDownloadCompletedEvent>(node, destinationFile, cancellationToken);
        }

        public static Task<DownloadInfo> DownloadForSync(this ParallelDownloadManager downloadManager, Node node,
            FileInfo destinationFile, CancellationToken cancellationToken)
        {
            return downloadManager.Download<FileDownloadStartedEvent, FileDownloadProgressEvent, FileSyncDownloadCompletedEvent>(node, destinationFile, cancellationToken);
        }
    }
}
