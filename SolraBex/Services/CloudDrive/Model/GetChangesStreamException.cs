/*
 * Exception that wraps an inner failure with a message; the base Exception receives both, then a
 * null message or a null inner exception is rejected.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetChangesStreamException : Exception
    {
        public GetChangesStreamException(string message, Exception innerException) : base(message,
            innerException)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (innerException == null) throw new ArgumentNullException(nameof(innerException));
        }
    }
}
