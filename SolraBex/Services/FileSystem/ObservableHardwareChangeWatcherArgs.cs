/*
 * Carries one hardware change: the drive details before and after it and the affected path, any of
 * which may be null.
 */
#pragma warning disable HAA0601, HAA0101, HAA0301
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public struct ObservableHardwareChangeWatcherArgs
    {
        [CanBeNull]
        public DriveDetails NewDetails { get; set; }
        [CanBeNull]
        public DriveDetails OldDetails { get; set; }
        [CanBeNull]
        public string Path { get; set; }
    }
}
