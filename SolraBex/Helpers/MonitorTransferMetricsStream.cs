/*
 * Wraps a stream so that reading it drives transfer metrics for one path. The first Read
 * subscribes the monitoring pipeline for the chosen started, progress and completed event types.
 * The read that reaches the end of the data calls ReadCompleted. Dispose disposes the base stream
 * first, then the monitoring subscription.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System;
    using System.IO;
	using System.Reactive.Linq;
	using Amazon.CloudDrive.Services.Events.Models;


	public class MonitorTransferMetricsStream<TStartedEvent, TSpeedEvent, TCompletedEvent> : HashStream
		where TStartedEvent : FileTransferStartedEvent, new()
		where TSpeedEvent : FileTransferProgressEvent, new()
		where TCompletedEvent : FileTransferCompletedEvent, new()
	{
		private readonly string _pathName;

		IDisposable _monitoringSubscription;
		volatile bool _started;
	

		public MonitorTransferMetricsStream(Stream innerStream, string pathName, bool disposeStream) : base(innerStream, true, disposeStream)
		{
			_pathName = pathName;
		}

		/// <summary>The completed event of this stream's transfer.</summary>
		public IObservable<TCompletedEvent> CompletedObservable => this.TransferCompleted<TCompletedEvent>(_pathName);

		/// <summary>The speed events of this stream's transfer.</summary>
		public IObservable<TSpeedEvent> SpeedObservable => this.TransferSpeed<TSpeedEvent>(pathName: _pathName);

		void TryStart()
		{
			if(_started)
			{
				return;
			}
			_started = true;
			_monitoringSubscription = this.MonitorTransferMetrics<TStartedEvent, TSpeedEvent, TCompletedEvent>(_pathName);
		}

		void TryEnd(int bytesRead)
		{
			if(!_started)
			{
				return;
			}
			var done = false;
			try
			{
				// A seekable stream is done once Position equals Length. For example, reading the
				// last 100 bytes of a 100-byte stream returns 100 but still ends it. Other streams
				// are done only when a read returns 0.
				done = CanSeek ? Position == Length : bytesRead == 0;
			}
			catch
			{
				// If Position or Length throws, this falls back to the zero-byte-read test.
				done = bytesRead == 0;
			}

			if(done)
			{
				ReadCompleted();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			TryStart();
			var bytesRead = base.Read(buffer, offset, count);
			TryEnd(bytesRead); 
			return bytesRead;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The subscription stays null if Read was never called, which is why it is disposed
			// null-conditionally.
			_monitoringSubscription?.Dispose();
		}
	}
}
