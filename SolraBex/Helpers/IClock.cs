namespace Amazon.CloudDrive.Helpers {
    using System;

    /// <summary>
    /// Provides the current time.
    /// </summary>
    public interface IClock {
        /// <summary>
        /// Gets the current local time.
        /// </summary>
        DateTimeOffset Now { get; }

        /// <summary>
        /// Gets the current UTC timezone time.
        /// </summary>
        DateTimeOffset UtcNow { get; }

        /// <summary>
        /// Checks whether current local time (according to Now) is considered non-business hour.
        /// </summary>
        /// <param name="appliesToWeekends">True to check whether weekend should be considered as non-business hours.</param>
        /// <returns>True if non-business hours.</returns>
        bool IsNonBusinessHours(bool appliesToWeekends = false);
    }
}
