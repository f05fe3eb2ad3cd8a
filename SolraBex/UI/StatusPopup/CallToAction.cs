/*
 * Call-to-action kinds, where None is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI.StatusPopup
{
    public enum CallToAction
    {
        None,
        RetryErrored,
        StartBackup
    }
}
