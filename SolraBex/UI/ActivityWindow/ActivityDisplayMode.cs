/*
 * Two display modes, where Processing is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public enum ActivityDisplayMode
    {
        Processing,
        Waiting
    }
}
