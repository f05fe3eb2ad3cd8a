/*
 * Exception type that carries a message and, optionally, an inner exception. It adds no members of
 * its own.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public class SyncSettingsCalledBeforeColdbootingException : Exception
    {
        public SyncSettingsCalledBeforeColdbootingException(string message) : base(message)
        {
        }

        public SyncSettingsCalledBeforeColdbootingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
