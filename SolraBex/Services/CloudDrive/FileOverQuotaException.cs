/*
 * Parameterless exception for a file that would put the account over quota; the backup upload
 * throws it after publishing the OverQuota state.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    using System;
    using Amazon.CloudDrive.Services.FileSystem.Model;

    [ExcludeFromCodeCoverage]
    public class FileOverQuotaException : Exception
    {
        public FileOverQuotaException()
            : base()
        {

        }
    }
}
