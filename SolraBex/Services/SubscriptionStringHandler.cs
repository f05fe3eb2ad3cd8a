/*
 * Supplies localized notification text for an expired trial and for an over-quota account. The
 * over-quota title, message and button text are picked by whether the account reports unlimited
 * photos. Each getter throws InvalidOperationException rather than return a null resource string.
 */
using System;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.Services
{
    public class SubscriptionStringHandler : ISubscriptionStringHandler
    {
        /// <summary>
        /// Read on every over-quota call rather than cached, so each string follows the account's
        /// HasUnlimitedPhotos value at that moment.
        /// </summary>
        private readonly IAccountInfo _accountInfo;

        public SubscriptionStringHandler(IAccountInfo accountInfo)
        {
            // Rejecting null here lets the over-quota getters dereference _accountInfo without
            // further checks.
            if (accountInfo == null)
            {
                throw new ArgumentNullException(nameof(accountInfo), "[NullGuard] accountInfo is null.");
            }

            _accountInfo = accountInfo;
        }

        public string GetSubscriptionExpiredMessage()
        {
            // The account is not consulted, so every account gets the same trial-expired message.
            return Strings.clouddrive_desktop_notification_trialexpired_message
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionExpiredMessage()' is null.");
        }

        public string GetSubscriptionOverQuotaMessage()
        {
            // Example: HasUnlimitedPhotos true returns the unlimited-photos message, and false
            // falls through to the free-tier message.
            if (_accountInfo.HasUnlimitedPhotos)
                return Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_message
                    ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionOverQuotaMessage()' is null.");
            return Strings.clouddrive_desktop_notification_overquota_freetier_message
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionOverQuotaMessage()' is null.");
        }

        public string GetSubscriptionOverQuotaTitle()
        {
            // Branches on the same flag as the message getter, so title and message match while
            // the flag is unchanged between calls.
            if (_accountInfo.HasUnlimitedPhotos)
                return Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_title
                    ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionOverQuotaTitle()' is null.");
            return Strings.clouddrive_desktop_notification_overquota_freetier_title
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionOverQuotaTitle()' is null.");
        }

        public string GetSubscriptionOverQuotaButtonText()
        {
            // Same flag test as the title and message, so the button text belongs to the same
            // variant.
            if (_accountInfo.HasUnlimitedPhotos)
                return Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_button
                    ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionOverQuotaButtonText()' is null.");
            return Strings.clouddrive_desktop_notification_overquota_freetier_button
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.SubscriptionStringHandler::GetSubscriptionOverQuotaButtonText()' is null.");
        }
    }
}
