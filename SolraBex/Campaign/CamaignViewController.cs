/*
 * Declares two empty classes carrying Objective-C registration names; their parameterless
 * constructors do nothing.
 */
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.Campaign
{
    [Register("CampaignView")]
    public class CampaignView
    {
        public CampaignView()
        {
        }
    }

    [Register("CampaignViewController")]
    public class CampaignViewController
    {
        public CampaignViewController()
        {
        }
    }
}
