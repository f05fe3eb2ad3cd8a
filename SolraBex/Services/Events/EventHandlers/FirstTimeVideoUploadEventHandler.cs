/*
 * Offers a one-time upsell window the first time a video file is uploaded. OnNextCore keeps only
 * file upload events whose path maps to a video type. It then takes _execLock through
 * Interlock.TryLock and hands the dialog attempt to a background task. TryShowUpsellWindow checks
 * the app, account and EU gates before showing the dialog and calling Satisfy. The continuation
 * logs any failure and releases the lock only while IsSatisfied is false, so a skipped or failed
 * attempt lets the next video upload try again.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.UpsellWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public sealed class FirstTimeVideoUploadEventHandler : ConditionalTransferEventHandler
    {
        /// <summary>
        /// Lock word shared between OnNextCore and the background continuation; once the handler is
        /// satisfied it is never released, so later video uploads cannot start another attempt.
        /// </summary>
        long _execLock;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IUpsellWindowService _upsellWindowService;

        protected override ConditionalEventHandlerKey Key => ConditionalEventHandlerKey.FirstTimeVideoUploadEventHandler;

        public FirstTimeVideoUploadEventHandler([NotNull] ICustomerSettings customerSettings,
                                                          [NotNull] IAppSettings appSettings,
                                                          [NotNull] ILocalization localization,
                                                          [NotNull] IUpsellWindowService upsellWindowService) : base(customerSettings)
        {
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings), $"[NullGuard] {nameof(customerSettings)} is null.");
            if (appSettings == null)
                throw new ArgumentNullException(nameof(appSettings), $"[NullGuard] {nameof(appSettings)} is null.");
            if (localization == null)
                throw new ArgumentNullException(nameof(localization), $"[NullGuard] {nameof(localization)} is null.");
            if (upsellWindowService == null)
                throw new ArgumentNullException(nameof(upsellWindowService), $"[NullGuard] {nameof(upsellWindowService)} is null.");
            _appSettings = appSettings;
            _localization = localization;
            _upsellWindowService = upsellWindowService;
        }

        protected override void OnNextCore(ITransferEvent value)
        {
            // The checks short-circuit in order, so TryLock is reached only for file upload events
            // with a video path, and the lock is never taken for events that would be ignored.
            if (value.TargetType == TargetType.File
                && IsUploadEvent(value)
                && MimeMapping.IsVideoType(value.Path)
                && Interlock.TryLock(ref _execLock))
            {
                // Don't await on showing the dialog so we don't hold up the handler for ALL events
                Task.Run(TryShowUpsellWindow)
                    .ContinueWith(t =>
                    {
                        // The continuation runs whether the task completed or faulted; t.Exception
                        // is the AggregateException wrapping whatever TryShowUpsellWindow threw.
                        if (t.Exception != null)
                        {
                            App.Logger.Error(t.Exception, "An error occurred while trying to display the upsell (FirstVideoUpload) window.");
                        }

                        if (!IsSatisfied())
                            Interlock.Unlock(ref _execLock);
                    });
            }
        }

        /// <summary>
        /// UploadStatusEvent always counts as an upload; a SyncStatusEvent counts only when its
        /// TransferType is Upload, and every other event type is rejected.
        /// </summary>
        private static bool IsUploadEvent(ITransferEvent value)
        {
            if (value is UploadStatusEvent)
            {
                return true;
            }

            if (value is SyncStatusEvent s)
            {
                return s.TransferType == SyncTransferType.Upload;
            }

            return false;
        }

        private async Task TryShowUpsellWindow()
        {
            // Each early return leaves the handler unsatisfied, so the continuation unlocks and a
            // later video upload checks these gates again.
            if (!_appSettings.UpsellWindowEnabled)
                return;

            // A missing Upsell entry is treated the same as one in any state other than Enabled.
            if (!CustomerSettings.AccountFeatures.ContainsKey(AccountFeatureName.Upsell) ||
                CustomerSettings.AccountFeatures[AccountFeatureName.Upsell] != AccountFeatureState.Enabled)
                return;

            if (_localization.IsEuropeanUnion && !_appSettings.UpsellEnabledInEuropeanUnion)
                return;

            await _upsellWindowService.ShowDialog(UpsellType.FirstVideoUpload)
                .ConfigureAwait(false);

            //Mark as done
            Satisfy();
        }
    }
}
