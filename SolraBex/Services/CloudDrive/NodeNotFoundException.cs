/*
 * Exception carrying a message and optionally an inner exception; its name marks a missing Cloud
 * Drive node, though nothing here throws it.
 */
using JetBrains.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public class NodeNotFoundException : Exception
    {
        public NodeNotFoundException([NotNull] string message)
            : base(message)
        {
        }

        public NodeNotFoundException([NotNull] string message, [NotNull] Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
