/*
 * Shows the over-quota upsell window when an AccountStateEvent reports the account as OverQuota.
 * Showings are rate-limited by a PersistedRepeatableTriggerState built from two customer-settings
 * keys, the 30-day and 90-day spans and the injected clock. OnNext filters on the account state
 * and asks the trigger state whether it may repeat. It then runs TryShowUpsellWindow through
 * RunIfAvailable on a single-slot semaphore. TryShowUpsellWindow checks the app-wide switch, the
 * EU setting and the account's Upsell feature before showing the dialog. Only a dialog that
 * completes without throwing records success on the trigger state; errors are logged and
 * swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.UpsellWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    [UsedImplicitly]
    public sealed class OverQuotaUploadEventHandler : AsyncCloudDriveEventHandler<AccountStateEvent>
    {
        /// <summary>
        /// Initial count of one, so only one caller at a time can hold it around the dialog
        /// attempt.
        /// </summary>
        private readonly SemaphoreSlim _execLock = new SemaphoreSlim(1);
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IUpsellWindowService _upsellWindowService;
        private readonly PersistedRepeatableTriggerState _triggerState;

        /// <summary>
        /// These keys are different ConditionalEventHandlerKey values from those in
        /// NearQuotaEventHandler, so the two upsells hand different keys to their trigger states.
        /// </summary>
        private const ConditionalEventHandlerKey PreviousShownKey = ConditionalEventHandlerKey.OverQuotaEventHandler;
        private const ConditionalEventHandlerKey FinalDateKey = ConditionalEventHandlerKey.OverQuotaEventHandlerEnd;
        // Delays before attempts to display the upsell window (allows us to adjust experiment).
        public static readonly TimeSpan DaysUntilNextDisplay = TimeSpan.FromDays(30);
        public static readonly TimeSpan DaysUntilFinalAttempt = TimeSpan.FromDays(90);

        // analytics values
        private const UpsellType UpsellTypeMetric = UpsellType.OverQuotaUpload;

        public OverQuotaUploadEventHandler([NotNull] ICustomerSettings customerSettings,
            [NotNull] IAppSettings appSettings, [NotNull] ILocalization localization,
            [NotNull] IUpsellWindowService upsellWindowService,
            [NotNull] Helpers.IClock clock)
        {
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings), $"[NullGuard] {nameof(customerSettings)} is null.");
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings), $"[NullGuard] {nameof(appSettings)} is null.");
            if (localization == null)
                throw new ArgumentNullException(nameof(localization), $"[NullGuard] {nameof(localization)} is null.");
            if (upsellWindowService == null)
                throw new ArgumentNullException(nameof(upsellWindowService), $"[NullGuard] {nameof(upsellWindowService)} is null.");
            if (clock == null)
                throw new ArgumentNullException(nameof(clock), $"[NullGuard] {nameof(clock)} is null.");

            _customerSettings = customerSettings;
            _appSettings = appSettings;
            _localization = localization;
            _upsellWindowService = upsellWindowService;
            _triggerState = new PersistedRepeatableTriggerState(
                customerSettings, PreviousShownKey, FinalDateKey,
                DaysUntilNextDisplay, DaysUntilFinalAttempt,
                clock);
        }

        public override async Task OnNext(AccountStateEvent value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), $"[NullGuard] {nameof(value)} is null.");

            // Every account state other than OverQuota is dropped here, before the trigger state
            // or the semaphore is touched.
            if (value.State != AccountState.OverQuota)
                return;

            // The repeat check comes before the lock, so an event the trigger state rules out
            // returns without waiting on or taking the semaphore.
            if (!CanRepeat())
                return;

            await _execLock.RunIfAvailable(async () =>
            {
                try
                {
                    await TryShowUpsellWindow().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Swallowing the exception keeps it out of the event pipeline; since Succeeded
                    // runs only after ShowDialog returns, a failed showing leaves the trigger
                    // state as it was.
                    App.Logger.Error(e, "An error occurred while trying to display the upsell (OverQuotaUploadEventHandler) window.");
                }
            }).ConfigureAwait(false);
        }

        private void Succeeded()
        {
            _triggerState.TriggerSucceeded();
        }

        private bool CanRepeat()
        {
            return _triggerState.CanRepeat();
        }

        private async Task TryShowUpsellWindow()
        {
            // Any early return skips Succeeded, so a later OverQuota event is again subject only
            // to CanRepeat.
            if (!_appSettings.UpsellWindowEnabled)
                return;

            if (_localization.IsEuropeanUnion && !_appSettings.UpsellEnabledInEuropeanUnion)
                return;

            // A missing Upsell entry is read with the Disabled fallback passed in, so only an
            // explicit Enabled state shows the window.
            _customerSettings.AccountFeatures.TryGetValue(AccountFeatureName.Upsell, out var upsellAccountState, AccountFeatureState.Disabled);
            if (upsellAccountState == AccountFeatureState.Enabled)
            {
                await _upsellWindowService.ShowDialog(UpsellType.OverQuotaUpload)
                    .ConfigureAwait(false);

                //Mark as done
                Succeeded();
            }
        }
    }
}
