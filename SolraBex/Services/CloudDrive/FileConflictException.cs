/*
 * Parameterless exception for a file conflict that carries no message or data, so callers can tell
 * it apart only by its type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    using System;
    using Amazon.CloudDrive.Services.FileSystem.Model;

    [ExcludeFromCodeCoverage]
    public class FileConflictException : Exception
    {
        public FileConflictException()
            : base()
        {
        }
    }
}
