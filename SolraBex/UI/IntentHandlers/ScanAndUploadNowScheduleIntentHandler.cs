/*
 * Handles a "scan and upload now" click for one backup item. It clears the schedule's deferred
 * uploads and requests a forced quick scan whose uploads are not deferred, so both already-queued
 * and newly found files can upload without waiting for the schedule's interval.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ScanAndUploadNowScheduleIntentHandler : IntentEventHandler<ScanAndUploadNowScheduleIntent>
    {
        private readonly IBackupScannerService _backupScannerService;
        private readonly IManualUploadDatabase _manualUploadDatabase;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException.
        /// </summary>
        public ScanAndUploadNowScheduleIntentHandler([NotNull] IBackupScannerService backupScannerService,
            [NotNull] IManualUploadDatabase manualUploadDatabase)
        {
            if (backupScannerService == null)
                throw new ArgumentNullException(nameof(backupScannerService),
                    $"[NullGuard] {nameof(backupScannerService)} is null.");
            if (manualUploadDatabase == null)
                throw new ArgumentNullException(nameof(manualUploadDatabase),
                    $"[NullGuard] {nameof(manualUploadDatabase)} is null.");

            _backupScannerService = backupScannerService;
            _manualUploadDatabase = manualUploadDatabase;
        }

        protected override void Execute(ScanAndUploadNowScheduleIntent value)
        {
            // A click with no item does nothing and is not counted.
            if (value.Item == null) return;

            var record = value.Item.ToScheduleRecord();
            App.AddBusinessMetric(BusinessMetrics.NumOfScanNowClick, 1);
            // Deferred uploads are reset before the scan is requested, so files queued by earlier
            // deferred scans are released together with whatever this scan finds.
            _manualUploadDatabase.ResetDeferredUploadsForSchedule(record.ScheduleId);
            // DeferUploads is fixed to false here whatever the schedule's interval is, and
            // ForceScan asks for the scan to run even when one might otherwise be skipped.
            _backupScannerService.RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan)
                                              { DeferUploads = false, ForceScan = true });
        }
    }
}
