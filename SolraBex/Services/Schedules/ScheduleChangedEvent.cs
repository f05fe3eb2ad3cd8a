/*
 * Carries a schedule record and the kind of change made to it as an event; the constructor throws
 * ArgumentNullException for a null record, so every instance it builds holds a record.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules
{
    public class ScheduleChangedEvent : ICloudDriveEvent
    {
        public ScheduleChangedEvent([NotNull] IScheduleRecord record, ScheduleChangeType changeType)
        {
            Record = record ?? throw new ArgumentNullException(nameof(record));
            ScheduleChangeType = changeType;
        }

        [CanBeNull]
        public IScheduleRecord Record { get; }
        public ScheduleChangeType ScheduleChangeType { get; }
    }
}
