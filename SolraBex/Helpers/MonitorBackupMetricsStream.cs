/*
 * Wraps a stream to raise upload-started, progress and backup-completed events for one path name,
 * with disposeStream false.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System.IO;
	using Amazon.CloudDrive.Services.Events.Models;


	public class MonitorBackupMetricsStream : MonitorTransferMetricsStream<FileUploadStartedEvent,FileUploadProgressEvent, FileBackupCompletedEvent>
	{
		public MonitorBackupMetricsStream(Stream innerStream, string pathName): base(innerStream, pathName, false)
		{
		}
	}
}
