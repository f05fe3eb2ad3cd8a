/*
 * Navigation badge states, where None is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI.NavigationMenu
{
    public enum BadgeState
    {
        None,
        Error,
        Activity,
        NewFeature
    }
}
