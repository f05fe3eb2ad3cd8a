/*
 * Maps only the schedule_id column and has no Table attribute, so it can receive rows that hold
 * just that value.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    [ExcludeFromCodeCoverage]
    public class ScheduleInfo
    {
        [Column( "schedule_id" )]
        public string ScheduleId { get; set; }
    }
}
