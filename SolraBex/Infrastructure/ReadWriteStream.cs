/*
 * Bytes written are appended to an in-memory queue guarded by a monitor on that queue, and reads
 * block on that monitor until enough bytes are queued or the writer has flushed. Write pulses a
 * waiting reader after adding data. Flush sets a flag and pulses so a reader can return fewer
 * bytes than it asked for. Dispose flushes, so a reader waiting for the tail is released.
 */
namespace Amazon.CloudDrive.Infrastructure
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Stream that allows a read-only stream to feed a write-only stream. Used in the offline restore case to assemble
	/// a contiguous stream from multiple file chunks.
	/// </summary>
	public sealed class ReadWriteStream : Stream
	{
		#region Public Methods

		/// <inheritdoc />
		public override bool CanRead => true;

		/// <inheritdoc />
		public override bool CanSeek => false;

		/// <inheritdoc />
		public override bool CanWrite => true;

		/// <inheritdoc />
		public override long Length => _buffer.Count;

		/// <inheritdoc />
		public override long Position { get { return 0; } set { throw new NotSupportedException(); } }

		/// <inheritdoc />
		public override void Flush()
		{
			_flushed = true;

			lock (_buffer)
			{
				Monitor.Pulse(_buffer);
			}
		}

		/// <inheritdoc />
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}

			if (offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException(offset < buffer.Length ? nameof(count) : nameof(offset));
			}

			lock (_buffer)
			{
				// The loop rechecks after each wake, because a pulse from a small write can leave
				// fewer than count bytes queued with no flush.
				while (!this.ReadAvailable(count))
				{
					Monitor.Wait(_buffer);
				}

				var length = 0;

				// After a flush the queue may hold fewer than count bytes, so only what is there
				// is returned: with 3 queued and count 8 it returns 3, and an empty queue returns
				// 0.
				while (length < count && _buffer.Count > 0)
				{
					buffer[offset + length++] = _buffer.Dequeue();
				}

				return length;
			}
		}

		/// <inheritdoc />
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}

			lock (_buffer)
			{
				// A new write clears the flushed state, so later reads block for a full count
				// again.
				_flushed = false;

				for (var i = 0; i < count; i++)
				{
					_buffer.Enqueue(buffer[offset + i]);
				}

				Monitor.Pulse(_buffer);
			}
		}
		#endregion

		#region Overrides of Stream

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Flush();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Private Methods

		private bool ReadAvailable(int count)
		{
			return _buffer.Count >= count || _flushed;
		}
		#endregion

		#region Private Data

		private readonly Queue<byte> _buffer = new Queue<byte>();

		private bool _flushed;

		#endregion
	}
}
