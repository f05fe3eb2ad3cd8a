/*
 * Treats four retry reasons as network related: network error, previous pause, missing resume
 * state and request timeout. Every other reason returns false.
 */
namespace Amazon.CloudDrive.Database
{
    public static class RetryReasonExtensions
    {
        public static bool IsNetworkRelated(this RetryReason retryReason)
        {
            return retryReason == RetryReason.NetworkError ||
                   retryReason == RetryReason.PreviouslyPaused ||
                   retryReason == RetryReason.NoResumeState ||
                   retryReason == RetryReason.RequestTimeOut;
        }
    }
}
