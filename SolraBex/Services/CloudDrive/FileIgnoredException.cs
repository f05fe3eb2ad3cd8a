/*
 * Exception carrying the Node of a file that was ignored rather than uploaded; the backup upload
 * reads Node to build its result. The constructor throws ArgumentNullException when message or
 * node is null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    using System;
    using Amazon.CloudDrive.Services.CloudDrive.Model;

    [ExcludeFromCodeCoverage]
    public class FileIgnoredException : Exception
    {
        public Node Node { get; private set; }

        public FileIgnoredException(string message, Node node)
            : base(message)
        {
            if (message == null) { throw new ArgumentNullException(nameof(message), "[NullGuard] message is null."); }

            Node = node ?? throw new ArgumentNullException(nameof(node), "[NullGuard] node is null.");
        }
    }
}
