/*
 * Parameterless exception the backup upload throws when a record's size is above the configured
 * maximum upload file size.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    using System;
    using Amazon.CloudDrive.Services.FileSystem.Model;

    [ExcludeFromCodeCoverage]
    public class FileSizeTooLargeException : Exception
    {
        public FileSizeTooLargeException()
            : base()
        {
        }
    }
}
