/*
 * Walks down a chain of wrapping streams to find a hash stream and returns its MD5, hashing the
 * stream first if needed. It returns null if no hash stream is found.
 */
using System;
using System.Threading;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Implements various extensions to the <see cref="DelegatingStream"/> class.
	/// </summary>
	public static class StreamExtensions
	{
		public static byte[] GetMd5Hash(this DelegatingStream stream, CancellationToken token)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			var innerStream = stream;
			do
			{
				var hashStream = innerStream as HashStream;
				if (hashStream != null)
				{
					hashStream.ComputeHash(token);
					return hashStream.Md5Hash;
				}

				// The walk stops when the next layer is not a delegating stream or has no inner
				// stream.
				innerStream = innerStream.InnerStream as DelegatingStream;

			} while (innerStream?.InnerStream != null);

			return default(byte[]);
		}
	}
}
