/*
 * Builds a file identity from the volume's system number and the file's number within it, as
 * reported by the macOS file manager for a path.
 */
using System;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Foundation;
using Serilog;

namespace Amazon.CloudDrive.Config
{
    public class MacSystemFileIdentifier : ISystemFileIdentifier
    {
        private readonly ILogger _logger;

        public MacSystemFileIdentifier(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public SystemFileIdentifier GetFileIdFromPath(TargetType targetType, string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            var fileAttributes = NSFileManager.DefaultManager.GetAttributes(path);
            // Returns null and logs an error when the attributes cannot be read or either number
            // is missing; a null path throws.
            if (fileAttributes != null && fileAttributes.SystemNumber != null && fileAttributes.SystemFileNumber != null)
            {
                // Example: system number 16777220 and file number 8612 become the strings
                // "16777220" and "8612".
                return new SystemFileIdentifier(Convert.ToString(fileAttributes.SystemNumber),
                    Convert.ToString(fileAttributes.SystemFileNumber));
            }

            _logger.Error($"Failed to get SystemFileIdentifier for path = {path}");
            return null;
        }
    }
}
