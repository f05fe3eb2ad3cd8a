/*
 * Copies a local file system object's path, target type and unknown-type reason into read-only
 * properties at construction. A null object throws ArgumentNullException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Services
{
[ExcludeFromCodeCoverage]
    public class PathTargetInfo
    {
        public PathTargetInfo(LocalFileSystemObject fso)
        {
            if (fso == null)
            {
                throw new ArgumentNullException(nameof(fso), "[NullGuard] fso is null.");
            }

            // The values are read once here, so reassigning fso's properties later does not change
            // this object.
            Path = fso.Path;
            Type = fso.TargetType;
            UnknownReason = fso.UnknownReason;
        }

        public string Path { get; }
        public TargetType Type { get; }
        public TargetTypeUnknownReason UnknownReason { get; }
    }
}
