/*
 * Wraps a stream to raise upload-started, progress and upload-completed events for one path name,
 * with disposeStream false.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System.IO;
	using Amazon.CloudDrive.Services.Events.Models;

	public class MonitorUploadMetricsStream : MonitorTransferMetricsStream<FileUploadStartedEvent, FileUploadProgressEvent, FileUploadCompletedEvent>
	{
		public MonitorUploadMetricsStream(Stream innerStream, string pathName) : base(innerStream, pathName, false)
		{
		}
	}
}
