/*
 * An IOException that also records the path of the temporary file involved, readable through
 * FilePath. Both constructors reject a null message or path with ArgumentNullException, and the
 * overload taking an inner exception rejects a null one too, so FilePath is never null once the
 * exception is constructed.
 */
using System;
using System.IO;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class TemporaryFileAccessException : IOException
    {
	    public string FilePath { get; }

	    public TemporaryFileAccessException([NullGuard.AllowNull]
		    string message, [NullGuard.AllowNull]
		    string filePath) : base(message)
	    {
		    if (message == null)
			    throw new ArgumentNullException(nameof(message));
		    if (filePath == null)
			    throw new ArgumentNullException(nameof(filePath));
		    FilePath = filePath;
	    }

	    public TemporaryFileAccessException([NullGuard.AllowNull]
		    string message, [NullGuard.AllowNull]
		    string filePath,
		    [NullGuard.AllowNull]
		    Exception innerException) : base(message, innerException)
	    {
		    if (message == null)
			    throw new ArgumentNullException(nameof(message));
		    if (filePath == null)
			    throw new ArgumentNullException(nameof(filePath));
		    if (innerException == null)
			    throw new ArgumentNullException(nameof(innerException));
		    FilePath = filePath;
	    }
    }    
}
