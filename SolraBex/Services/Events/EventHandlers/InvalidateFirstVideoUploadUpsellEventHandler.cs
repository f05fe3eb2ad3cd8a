/*
 * Runs when the get-changes start step completes. If the local database already holds video nodes,
 * it records the first-video-upload condition as satisfied. It writes the same
 * ConditionalEventHandlerKey that FirstTimeVideoUploadEventHandler uses as its Key, stamped with
 * the current local time.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public sealed class InvalidateFirstVideoUploadUpsellEventHandler : CloudDriveEventHandler<CloudDriveGetChangesStartCompletedEvent>
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;

        public InvalidateFirstVideoUploadUpsellEventHandler([NotNull] ICustomerSettings customerSettings, [NotNull] ICloudDriveDatabase cloudDriveDatabase)
        {
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings), $"[NullGuard] {nameof(customerSettings)} is null.");
            if (cloudDriveDatabase == null)
                throw new ArgumentNullException(nameof(cloudDriveDatabase), $"[NullGuard] {nameof(cloudDriveDatabase)} is null.");
            _customerSettings = customerSettings;
            _cloudDriveDatabase = cloudDriveDatabase;
        }

        public override void OnNext(CloudDriveGetChangesStartCompletedEvent value)
        {
            if(value == null) throw new ArgumentNullException(nameof(value), $"[NullGuard] {nameof(value)} is null.");
            // Once the key is present, the database query is skipped and the earlier timestamp is
            // never overwritten.
            if (_customerSettings.SatisfiedConditonalEventHandlers.ContainsKey(ConditionalEventHandlerKey.FirstTimeVideoUploadEventHandler))
                return;

            if (_cloudDriveDatabase.HasVideoNodes())
                SatisfyFirstTimeVideoUploadKey();
        }

        private void SatisfyFirstTimeVideoUploadKey()
        {
            // Reads the dictionary, sets the entry and assigns the dictionary back, so the
            // SatisfiedConditonalEventHandlers setter runs instead of relying only on mutating the
            // instance that was returned.
            var dic = _customerSettings.SatisfiedConditonalEventHandlers;
            dic[ConditionalEventHandlerKey.FirstTimeVideoUploadEventHandler] = DateTimeOffset.Now;
            _customerSettings.SatisfiedConditonalEventHandlers = dic;
        }
    }
}
