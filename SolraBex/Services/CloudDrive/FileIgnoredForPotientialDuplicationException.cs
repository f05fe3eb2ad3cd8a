/*
 * Exception that carries only a message; passing a null message throws ArgumentNullException
 * instead of building it.
 */
using System;
using NullGuard;

namespace Amazon.CloudDrive.Services.CloudDrive
{
	public class FileIgnoredForPotientialDuplicationException : Exception
	{
		public FileIgnoredForPotientialDuplicationException([AllowNull] string message) : base(message)
		{
            if (message == null) throw new ArgumentNullException(nameof(message));
        }
	}
}
