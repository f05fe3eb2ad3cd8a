/*
 * Shows the near-quota upsell window when a NearQuotaEvent arrives, rate-limited by a
 * PersistedRepeatableTriggerState. That state is built from two customer-settings keys, the 30-day
 * and 90-day spans and the injected clock. OnNext first asks the trigger state whether it may
 * repeat. It then runs TryShowUpsellWindow through RunIfAvailable on a single-slot semaphore,
 * logging any error instead of rethrowing it. TryShowUpsellWindow checks the app-wide switch, the
 * EU setting and the account's Upsell feature, then shows the dialog. Only after the dialog
 * completes does it tell the trigger state that it succeeded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.UpsellWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    [UsedImplicitly]
    public sealed class NearQuotaEventHandler : AsyncCloudDriveEventHandler<NearQuotaEvent>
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

        private const ConditionalEventHandlerKey PreviousShownKey = ConditionalEventHandlerKey.NearQuotaEventHandler;
        private const ConditionalEventHandlerKey FinalDateKey = ConditionalEventHandlerKey.NearQuotaEventHandlerEnd;
        /// <summary>
        /// Handed to the trigger state together with the clock; as public static readonly values
        /// they are fixed for the life of the process and readable outside the class.
        /// </summary>
        public static readonly TimeSpan DaysUntilNextDisplay = TimeSpan.FromDays(30);
        public static readonly TimeSpan DaysUntilFinalAttempt = TimeSpan.FromDays(90);

        // analytics values
        private const UpsellType UpsellTypeMetric = UpsellType.NearQuota;

        public NearQuotaEventHandler([NotNull] ICustomerSettings customerSettings, [NotNull] IAppSettings appSettings,
            [NotNull] ILocalization localization, [NotNull] IUpsellWindowService upsellWindowService,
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

        public override async Task OnNext([CanBeNull] NearQuotaEvent value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), $"[NullGuard] {nameof(value)} is null.");

            // Checked before the semaphore, so events the trigger state rules out return without
            // touching the lock.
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
                    // Errors from the dialog are logged here and never reach the event pipeline;
                    // because Succeeded runs only after ShowDialog returns, a failed attempt
                    // leaves the trigger state unchanged.
                    App.Logger.Error(e, "An error occurred while trying to display the upsell (NearQuotaEventHandler) window.");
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
            // Each early return skips Succeeded, so the trigger state is not told of a showing and
            // a later NearQuotaEvent is again subject only to CanRepeat.
            if (!_appSettings.UpsellWindowEnabled)
                return;
            if (_localization.IsEuropeanUnion && !_appSettings.UpsellEnabledInEuropeanUnion)
                return;

            // A missing Upsell entry is read with the Disabled fallback passed in, so only an
            // explicit Enabled state shows the window.
            _customerSettings.AccountFeatures.TryGetValue(AccountFeatureName.Upsell, out var upsellAccountState, AccountFeatureState.Disabled);
            if (upsellAccountState == AccountFeatureState.Enabled)
            {
                await _upsellWindowService.ShowDialog(UpsellType.NearQuota)
                    .ConfigureAwait(false);

                //Mark as done
                Succeeded();
            }
        }

    }
}
