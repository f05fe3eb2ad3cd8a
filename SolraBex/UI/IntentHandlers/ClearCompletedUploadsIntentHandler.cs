/*
 * Handles a request to clear finished uploads with a confirm-then-clear flow: a modal dialog is
 * shown through the drive window service. Only a confirming answer clears completed entries in the
 * manual upload database and records a status-click metric tagged Clear/ManualUpload. Any other
 * answer leaves the database unchanged and records nothing.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Clears completed items for upload.
    /// Present a message box to the user and performs clearing.
    /// </summary>
    public class ClearCompletedUploadsIntentHandler : AsyncIntentEventHandler<ClearCompletedUploadsIntent>
    {
        private readonly IManualUploadDatabase _db;
        private readonly IDriveWindowService _driveWindowService;

        public ClearCompletedUploadsIntentHandler([AllowNull]IManualUploadDatabase db, [AllowNull]IDriveWindowService driveWindowService)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (driveWindowService == null)
            {
                throw new ArgumentNullException(nameof(driveWindowService));
            }

            _db = db;
            _driveWindowService = driveWindowService;
        }

        /// <summary>
        /// ConfigureAwait(false) means the clear and the metric may run on a thread-pool thread
        /// rather than on the thread that raised the intent.
        /// </summary>
        protected override async Task ExecuteAsync(ClearCompletedUploadsIntent value)
        {
            var result = await _driveWindowService.ShowModalDialog(dialogService =>
                dialogService.ShowModalDialog(
                            Strings.clouddrive_desktop_statuswindow_clearcompletedconfirmationheader,
                            Strings.clouddrive_desktop_statuswindow_uploads_clearcompletedconfirmationtextmessage,
                            Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle,
                            Strings.clouddrive_desktop_cancel)
                ).ConfigureAwait(false);

            if (result == DialogResult.PositiveActionClicked)
            {
                // ClearCompleted is called with scheduleId "ManualUpload", the same string the
                // metric below uses as its last tag.
                _db.ClearCompleted(scheduleId: "ManualUpload");
                App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "Clear", "ManualUpload");
            }
        }
    }
}
