/*
 * Decides whether the upsell window may be shown by checking gates in order and returning false at
 * the first one that fails. A customer whose marketplace id matches japanMarketplaceId needs
 * UpsellEnabledInJapan. Every customer needs UpsellWindowEnabled. A customer flagged as in the
 * European Union needs UpsellEnabledInEuropeanUnion. Finally, the account's Upsell feature must be
 * Enabled.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos;
using NullGuard;

namespace Amazon.CloudDrive.Services.Upsell
{
    public class UpsellAvailabilityService : IUpsellAvailabilityService
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IDomainProvider _domainProvider;

        public UpsellAvailabilityService(ICustomerSettings customerSettings, IAppSettings appSettings,
            ILocalization localization, IDomainProvider domainProvider)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (localization == null)
            {
                throw new ArgumentNullException(nameof(localization));
            }

            if (domainProvider == null)
            {
                throw new ArgumentNullException(nameof(domainProvider));
            }

            _customerSettings = customerSettings;
            _appSettings = appSettings;
            _localization = localization;
            _domainProvider = domainProvider;
        }

        public bool ShouldDisplayUpsellWindow()
        {
            const string japanMarketplaceId = "A1VC38T7YXB528";

            var isInJapan = _domainProvider.GetMarketplaceId() == japanMarketplaceId;
            if (isInJapan && !_appSettings.UpsellEnabledInJapan)
            {
                return false;
            }

            // This global switch is checked after the marketplace gate, but since every check only
            // returns false, the order does not change the result.
            if (!_appSettings.UpsellWindowEnabled)
            {
                return false;
            }

            if (_localization.IsEuropeanUnion && !_appSettings.UpsellEnabledInEuropeanUnion)
            {
                return false;
            }

            // Disabled is passed as the fallback value for upsellState, and the returned bool is
            // discarded, so only upsellState decides.
            var _ = _customerSettings.AccountFeatures.TryGetValue(AccountFeatureName.Upsell, out var upsellState,
                AccountFeatureState.Disabled);
            // Any state other than Enabled hides the window, not only Disabled.
            if (upsellState != AccountFeatureState.Enabled)
            {
                return false;
            }

            return true;
        }
    }
}
