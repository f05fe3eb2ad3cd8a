/*
 * Optionally names a schedule id; both constructors accept null, and null is the value when none
 * is given.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents
{
    public class RetryErroredUploadsIntent : UserIntentEvent
    {
        public RetryErroredUploadsIntent()
        {
        }

        public RetryErroredUploadsIntent([CanBeNull] string scheduleId)
        {
            ScheduleId = scheduleId;
        }

        public string ScheduleId { get; set; }
    }
}
