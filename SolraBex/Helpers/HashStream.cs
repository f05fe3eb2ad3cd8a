using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// A stream for observing hash computation.
	/// 
	/// This is so that we don't need to read through a file twice when we determine the 
	/// file is big enough to perform manual/chunked upload just to compute the hashes after.
	/// </summary>
	public class HashStream : ObservableStream
	{
		private readonly bool _hashOnlyOnce;

		/// <summary>
		/// Whether the 'end of the file' has been reached for this stream.
		/// This is to check for any potential race conditions while reading the stream.
		/// </summary>
		private bool _endOfFileReached;

		private HashAlgorithm _crc32;
		private HashAlgorithm _md5;

		/// <summary>
		/// Object used for locking when hashing the stream for the first time.
		/// </summary>
		[NotNull]
		private readonly object _computeHashLock;

		/// <summary>
		/// Initializes a new instance of the <see cref="HashStream"/> class.
		/// </summary>
		/// <param name="innerStream">The stream from which the data to be hashes is read.</param>
		/// <param name="hashOnlyOnce">Signifies whether to hash the data only once.</param>
		/// <param name="disposeStream">Whether to dispose the wrapped stream when this instance is disposed.</param>
		public HashStream(Stream innerStream, bool hashOnlyOnce = true, bool disposeStream = false)
			: base(innerStream, disposeStream)
		{
			if (innerStream == null)
			{
				throw new ArgumentNullException(nameof(innerStream));
			}

			_computeHashLock = new object();
			_hashOnlyOnce = hashOnlyOnce;
		}

		/// <summary>
		/// A write-only sink: what is written is hashed and dropped; the hashes are finished when first read.
		/// </summary>
		public HashStream() : this(Stream.Null, false)
		{
			_sink = true;
		}

		private readonly bool _sink;
		private byte[] _crc32Hash;
		private byte[] _md5Hash;

		public byte[] Crc32Hash { get { EndSink(); return _crc32Hash; } private set { _crc32Hash = value; } }

		public byte[] Md5Hash { get { EndSink(); return _md5Hash; } private set { _md5Hash = value; } }

		protected bool StreamHashed => _crc32Hash != null && _md5Hash != null;

		private void EndSink()
		{
			if (!_sink || _md5 == null)
			{
				return;
			}

			_md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
			_crc32.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
			_md5Hash = _md5.Hash;
			_crc32Hash = _crc32.Hash;
			_md5.Dispose();
			_crc32.Dispose();
			_md5 = null;
			_crc32 = null;
		}

		protected bool NeedToHashStream => !StreamHashed || !_hashOnlyOnce;

		/// <summary>
		/// Computes the Md5 and Crc32 hashes using the internal stream.
		/// </summary>
		/// <param name="cancellationToken">The cancellationToken.</param>
		/// <returns>True if the stream was hashed; otherwise false.</returns>
		/// <exception cref="OperationCanceledException">
		/// The <paramref name="cancellationToken"/> has been asked to be canceled.
		/// </exception>
		public bool ComputeHash(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Avoid unnecessary locking
			if (StreamHashed)
			{
				return true;
			}

			// Ensure we only locking in the first invocation (if parallel)
			lock (_computeHashLock)
			{
				// Check again that the file hasn't been hashed already
				if (StreamHashed)
				{
					return true;
				}

				var stopwatch = Stopwatch.StartNew();
				var hashes = InnerStream.ToMd5AndCrc(cancellationToken);
				stopwatch.Stop();

				App.Logger.Information("MD5 completed in {Elapsed:F2}s for {Path} - {MD5}", stopwatch.Elapsed.TotalSeconds, Name, hashes.Md5String);

				Md5Hash = hashes.Md5;
				Crc32Hash = hashes.Crc32;

				return StreamHashed;
			}
		}

		private void ResetHashAlgorithms()
		{
			_md5?.Dispose();
			_crc32?.Dispose();

			_md5 = HashExtensions.CreateHashAlgorithm("MD5");
			_crc32 = HashExtensions.CreateHashAlgorithm("CRC32");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_md5?.Dispose();
				_crc32?.Dispose();
			}

			base.Dispose(disposing);
		}

		public override long Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				if (value == 0 && NeedToHashStream)
				{
					ResetHashAlgorithms();
					_endOfFileReached = false;
					base.Position = value;
				}
				else
				{
					if (NeedToHashStream)
					{
						throw new NotSupportedException("You cannot seek to anything other than the begining when using HashStream.");
					}
					base.Position = value;
				}
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (offset == 0 && origin == SeekOrigin.Begin && NeedToHashStream)
			{
				ResetHashAlgorithms();
				_endOfFileReached = false;
				return base.Seek(offset, origin);
			}

			if (NeedToHashStream)
			{
				throw new NotSupportedException("You cannot seek to anything other than the begining when using HashStream.");
			}

			return base.Seek(offset, origin);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}

			int bytesRead = base.Read(buffer, offset, count);
			if (_endOfFileReached && bytesRead > 0)
			{
				Assume.ShouldNotHappen($"The end of file was already reached, there shouldn't have been any more bytes to read for '{Name}'.");
			}
			TryHash(buffer, offset, bytesRead);
			TryEnd(bytesRead);
			return bytesRead;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}

			base.Write(buffer, offset, count);
			TryHash(buffer, offset, count);
			TryEnd(count);
		}

		/// <summary>
		/// Compute the hash of the buffer if the stream still needs to be hashed.
		/// </summary>
		/// <param name="buffer">The data to hash.</param>
		/// <param name="offset">The offset in the buffer at which the data starts.</param>
		/// <param name="bytesRead">The number of bytes in the buffer to hash.</param>
		private void TryHash(byte[] buffer, int offset, int bytesRead)
		{
			if (!NeedToHashStream)
			{
				return;
			}

			if (_md5 == null)
			{
				_md5 = HashExtensions.CreateHashAlgorithm("MD5");
			}

			if (_crc32 == null)
			{
				_crc32 = HashExtensions.CreateHashAlgorithm("CRC32");
			}

			if (bytesRead > 0)
			{
				_md5.TransformBlock(buffer, offset, bytesRead, null, 0);
				_crc32.TransformBlock(buffer, offset, bytesRead, null, 0);
			}
		}

		/// <summary>
		/// Finalize the computation if the last end of stream is reached.
		/// </summary>
		/// <param name="bytesRead">The number of bytes processed by the last operation.</param>
		private void TryEnd(int bytesRead)
		{
			if (_endOfFileReached || _sink)
			{
				return;
			}

			var endOfStream = false;
			try
			{
				endOfStream = CanSeek
					? Position == Length
					: bytesRead == 0;
			}
			catch
			{
				endOfStream = bytesRead == 0;
			}

			if (!NeedToHashStream)
			{
				return;
			}

			if (endOfStream)
			{
				_endOfFileReached = true;
				_md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
				_crc32.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

				Md5Hash = _md5.Hash;
				Crc32Hash = _crc32.Hash;

				ResetHashAlgorithms();
			}
		}
	}
}
