/*
 * Reports which upload record ids were deleted for one schedule. Both values are stored as passed,
 * so Ids may be a lazy sequence.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class DeletedUploadRecordsEvent : ICloudDriveEvent
    {
        public DeletedUploadRecordsEvent([NotNull] string scheduleId, [NotNull] IEnumerable<long> ids)
        {
            ScheduleId = scheduleId;
            Ids = ids;
        }

        public string ScheduleId { get; }

        public IEnumerable<long> Ids   { get; }
    }
}
