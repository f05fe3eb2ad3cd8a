using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public sealed partial class BackupRecordsChanged
    {
        /// <summary>
        /// The records are kept as given; the schedule is the first record's.
        /// </summary>
        public BackupRecordsChanged(RecordChangeType changeType, IEnumerable<IAutoSaveRecord> records)
            : base(records.FirstOrDefault()?.ScheduleId)
        {
            ChangeType = changeType;
            Records = records;
        }
    }
}
