/*
 * Exception that must be built with a message, and optionally an inner exception. Unlike the base
 * Exception, both constructors throw ArgumentNullException when given a null argument.
 */
namespace Amazon.CloudDrive.Services.FilesSync
{
    using System;

    public class FallbackToCreateDeleteException : Exception
    {
        public FallbackToCreateDeleteException(string message) : base(message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
        }

        public FallbackToCreateDeleteException(string message, Exception innerException) : base(message, innerException)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (innerException == null) throw new ArgumentNullException(nameof(innerException));
        }
    }
}
