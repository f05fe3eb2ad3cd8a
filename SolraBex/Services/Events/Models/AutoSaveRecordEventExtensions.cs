/*
 * Turns one or many auto-save records into a BackupRecordsChanged event tagged Commit or Delete.
 * Each single-record overload passes record.FromSingle() to its sequence overload, and both
 * sequence overloads end in AsChanged.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public static class AutoSaveRecordEventExtensions
    {
        public static IBackupEvent ToCommitEvent([NotNull] this IAutoSaveRecord record)
            => record
                .FromSingle()
                .ToCommitEvent();

        public static IBackupEvent ToCommitEvent([NotNull] this IEnumerable<IAutoSaveRecord> records)
            => records
                .AsChanged(RecordChangeType.Commit);

        public static IBackupEvent ToDeleteEvent([NotNull] this IAutoSaveRecord record)
            => record
                .FromSingle()
                .ToDeleteEvent();

        public static IBackupEvent ToDeleteEvent([NotNull] this IEnumerable<IAutoSaveRecord> records)
            => records
                .AsChanged(RecordChangeType.Delete);

        /// <summary>
        /// AsChanged does not enumerate the sequence itself; it hands it to the event's constructor
        /// as given.
        /// </summary>
        private static IBackupEvent AsChanged([NotNull] this IEnumerable<IAutoSaveRecord> record, RecordChangeType changeType) => new BackupRecordsChanged(changeType, record);
    }
}
