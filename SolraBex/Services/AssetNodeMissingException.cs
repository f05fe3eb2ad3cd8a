using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Thrown when an asset node cannot be found
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AssetNodeMissingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        /// <param name="message">Message to send to the user</param>
        public AssetNodeMissingException(string message)
            : base(message)
        {
            // The message is passed to the base constructor before this check runs, so a null
            // message throws only after that call.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message), "[NullGuard] message is null.");
            }
        }
    }
}
