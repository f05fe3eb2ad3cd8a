/*
 * Groups fixed value sets as nested enums: window state, picker outcome, software version, file
 * size, transfer mode, app state, login window type, source, attempt, reliability, media type,
 * region, backup session event, scan source, delighter and home tab event. Members are referenced
 * as Pivots.Enum.Member. The class is static and excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public static class Pivots
    {
        /// <summary>
        /// No member has an explicit value, so numbering starts at zero in declaration order, and
        /// reordering members changes their integer values.
        /// </summary>
        public enum DriveWindowState
        {
            Closed,
            Open
        }

        public enum DownloadPicker
        {
            Success,
            Timeout
        }

        /// <summary>
        /// Holds a single member, CurrentVersion.
        /// </summary>
        public enum SoftwareVersion
        {
            CurrentVersion,
        }

        public enum FileSize
        {
            Small,
            Medium,
            Large,
        }

        public enum TransferMode
        {
            Backup,
            Restore,
            Sync,
        }

        public enum AppState
        {
            Idle,
            Transferring,
        }

        public enum LoginWindowType
        {
            IE,
            Edge
        }

        public enum Source
        {
            S3,
            Deployment
        }

        public enum Attempt
        {
            Attempt,
            Failed,
            Success,
        }

        public enum Reliability
        {
            Success,
            Failure,
        }

        public enum MediaType
        {
            Photos,
            Videos,
            Other,
        }

        /// <summary>
        /// RestOfWorld is the last member and covers every region not listed; ILocalization exposes
        /// a value of this type as RegionPivot.
        /// </summary>
        public enum Region
        {
            AU,
            BR,
            CA,
            CN,
            DE,
            ES,
            FR,
            GB,
            IT,
            JP,
            US,
            RestOfWorld
        }

        public enum BackupSessionEventType
        {
            BackupComplete,
            Foreground,
            Background
        }

        public enum ScanSource
        {
            Enumeration,
            FileEvent
        }

        public enum Delighter
        {
            ThisDay,
            Stories
        }

        public enum HomeTabEvent
        {
            Browse,
            FunFact,
            Memories,
            Recents,
            Stats,
        }
    }
}
