/*
 * Wraps a stream to raise download-started, progress and download-completed events for one path
 * name, with disposeStream true.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System.IO;
	using Amazon.CloudDrive.Services.Events.Models;


	public class MonitorDownloadMetricsStream: MonitorTransferMetricsStream<FileDownloadStartedEvent, FileDownloadProgressEvent, FileDownloadCompletedEvent>
	{		
		public MonitorDownloadMetricsStream(Stream innerStream, string pathName): base(innerStream, pathName, true)
		{
		}
	}
}
