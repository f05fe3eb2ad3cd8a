namespace Amazon.CloudDrive.Helpers
{
	using System;
	using System.IO;
	using System.Reactive.Subjects;
	using Amazon.CloudDrive;
	using Serilog;
	using Amazon.CloudDrive.Database;
	using System.IO.Compression;

	/// <summary>
	/// Stream wrapper that reports the byte count of every read and write. Both signals complete at
	/// most once, on dispose or when a subclass calls completion.
	/// </summary>
	public class ObservableStream: DelegatingStream
	{
		readonly object _disposeLock;
		readonly Subject<int> _onRead;
		readonly Subject<int> _onWrite;
		bool _disposed;

		public ObservableStream(Stream innerStream, bool disposeStream = false) : base(innerStream, disposeStream)
		{
			_disposeLock = new object();
			_onRead = new Subject<int>();
			_onWrite = new Subject<int>();
			_disposed = false;
		}

		public IObservable<int> OnRead
		{
			get { return _onRead; }
		}

		public IObservable<int> OnWrite
		{
			get { return _onWrite; }
		}

		public override string ToString()
		{
			return $"ObservableStream({Name})";
		}

		protected void ReadCompleted()
		{
			_onRead?.OnCompleted();
		}

		protected void WriteCompleted()
		{
			_onWrite?.OnCompleted();
		}

		protected override void Dispose(bool disposing)
		{
			// The lock and flag make completion signals fire only once when Dispose runs again or
			// concurrently; they fire before the inner stream is disposed, so subscribers still read
			// its length and position.
			lock(_disposeLock)
			{
				if(!_disposed)
				{
					ReadCompleted();
					WriteCompleted();
					_disposed = true;
				}
			}
			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			var readCount = base.Read(buffer, offset, count);
			// A zero count is also reported, which lets subscribers see end of stream.
			_onRead.OnNext(readCount);
			return readCount;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			base.Write(buffer, offset, count);
			_onWrite.OnNext(count);
		}
	}
}
