/*
 * Notification that also carries a settable CampaignUrl; nothing here reads the value.
 */
namespace Amazon.CloudDrive.Services.Events.Notifications
{
    using System.Diagnostics.CodeAnalysis;

    public class CampaignNotification : CloudDriveNotification
    {
        [ExcludeFromCodeCoverage]
        public string CampaignUrl { get; set; }
    }

}
