/*
 * Holds a Foundation process-activity token for the life of the object, so the system treats the
 * work as user-initiated until Dispose ends the activity.
 */
using System;
using Foundation;

namespace Amazon.CloudDrive.Helpers
{
    public class PreventSleep : IDisposable
    {
        private NSObject _activity;

        public PreventSleep(string reason)
        {
            if (reason == null) throw new ArgumentNullException(nameof(reason));

            // The mask clears the sudden-termination-disabled bit from the user-initiated option
            // set, so this activity does not block sudden termination.
            _activity = NSProcessInfo.ProcessInfo.BeginActivity(NSActivityOptions.UserInitiated
                                                                & ~NSActivityOptions.SuddenTerminationDisabled,
                                                                reason);
        }

        public void Dispose()
        {
            if (_activity != null)
            {
                NSProcessInfo.ProcessInfo.EndActivity(_activity);
                // Clearing the field means repeated Dispose calls end the activity only once.
                _activity = null;
            }
        }
    }
}
