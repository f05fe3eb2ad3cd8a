/*
 * User-facing item states, where Processing is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI
{
    public enum UserStatus
    {
        Processing,
        Canceled,
        Failed,
        NeedsUserAttention,
        Waiting,
        Completed,
        Skipped
    }
}
