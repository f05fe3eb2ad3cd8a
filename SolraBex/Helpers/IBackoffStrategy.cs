namespace Amazon.CloudDrive.Helpers {
    using System;

    /// <summary>
    /// Back off strategies to be used in retry attempts
    /// </summary>
    public interface IBackoffStrategy {
        /// <summary>
        /// Required method for calculating the backoff time to wait before the next action.
        /// </summary>
        /// <returns>A timespan to wait before trying again.</returns>
        TimeSpan GetBackOff(int currentRetryCount);
    }
}
