/*
 * Supplies text for subscription expiry and over-quota notices: message, title and button label.
 */
namespace Amazon.CloudDrive.Services
{
    public interface ISubscriptionStringHandler
    {
        string GetSubscriptionExpiredMessage();
        string GetSubscriptionOverQuotaMessage();
        string GetSubscriptionOverQuotaTitle();
        string GetSubscriptionOverQuotaButtonText();
    }
}
