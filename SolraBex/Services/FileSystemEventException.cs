using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services
{
	/// <summary>
    /// Exception that also contains this event object.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [ExcludeFromCodeCoverage]
	public class FileSystemEventException : Exception
	{
        /// <summary>
        /// Gets the event.
        /// </summary>
        /// <value>
        /// The event.
        /// </value>
        public FileSystemEvent Event { get; }
	}
}
