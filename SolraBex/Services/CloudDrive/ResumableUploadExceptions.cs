using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// A resumable upload stayed in a waiting state (e.g. RETRY_LATER) for longer than allowed.
    /// </summary>
    public class ResumableFileAbortedException : Exception
    {
        public ResumableFileAbortedException(string state, TimeSpan duration)
            : base($"Resumable upload aborted after {duration} in state {state}.")
        {
            State = state;
            Duration = duration;
        }

        public string State { get; }

        public TimeSpan Duration { get; }
    }

    /// <summary>
    /// A pending node's upload is given up and is to be retried from the start.
    /// </summary>
    public class PendingNodeAbortRetryException : Exception
    {
        public PendingNodeAbortRetryException(string message = null) : base(message)
        {
        }
    }

    /// <summary>
    /// A pending node is still completing on the service; the upload is to be retried later.
    /// </summary>
    public class PendingNodeRetryLaterException : Exception
    {
        public PendingNodeRetryLaterException(string message = null) : base(message)
        {
        }
    }
}
