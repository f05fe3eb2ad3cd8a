/*
 * Wraps a stream to raise upload-started, progress and sync-upload-completed events for one path
 * name, with disposeStream false.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System.IO;
	using Amazon.CloudDrive.Services.Events.Models;


	public class MonitorSyncUploadMetricsStream : MonitorTransferMetricsStream<FileUploadStartedEvent, FileUploadProgressEvent, FileSyncUploadCompletedEvent>
	{
		public MonitorSyncUploadMetricsStream(Stream innerStream, string pathName): base(innerStream, pathName, false)
		{
		}
	}
}
