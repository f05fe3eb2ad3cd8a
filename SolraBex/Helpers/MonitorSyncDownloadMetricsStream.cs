/*
 * Wraps a stream to raise download-started, progress and sync-download-completed events for one
 * path name, with disposeStream true.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System.IO;
	using Amazon.CloudDrive.Services.Events.Models;

	public class MonitorSyncDownloadMetricsStream : MonitorTransferMetricsStream<FileDownloadStartedEvent, FileDownloadProgressEvent, FileSyncDownloadCompletedEvent>
	{
		public MonitorSyncDownloadMetricsStream(Stream innerStream, string pathName): base(innerStream, pathName, true)
		{
		}
	}
}
