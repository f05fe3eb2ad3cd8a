/*
 * Defines backup events keyed by a schedule id. BackupRequerySuggested carries only the id, while
 * BackupRecordsChanged also exposes a change type and the affected auto-save records.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public abstract class BackupEvent : IBackupEvent
    {
        protected BackupEvent(string scheduleId)
        {
            ScheduleId = scheduleId;
        }
        public string ScheduleId { get; }
    }

    public sealed class BackupRequerySuggested : BackupEvent
    {
        public BackupRequerySuggested([NotNull]string scheduleId) : base(scheduleId)
        {
        }
    }

    public sealed partial class BackupRecordsChanged : BackupEvent
    {
        /// <summary>
        /// This is Commit or Delete when the event is built through AutoSaveRecordEventExtensions.
        /// </summary>
        public RecordChangeType ChangeType { get; }

        public IEnumerable<IAutoSaveRecord> Records { get; }
    }
}
