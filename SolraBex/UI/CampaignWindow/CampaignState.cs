/*
 * Campaign lifecycle states, where None is 0 and therefore the default.
 */
namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public enum CampaignState
    {
        None,
        Launched,
        Complete,
        Closed
    }
}
