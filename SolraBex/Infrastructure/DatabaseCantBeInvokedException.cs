using System;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// A database that could not be resolved when it was needed (e.g. before sign-in).
    /// </summary>
    public class DatabaseCantBeInvokedException : Exception
    {
        public DatabaseCantBeInvokedException(string databaseName)
            : base($"Database '{databaseName}' can't be invoked.")
        {
        }
    }
}
