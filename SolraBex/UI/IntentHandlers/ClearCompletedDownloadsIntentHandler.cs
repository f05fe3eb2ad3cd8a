/*
 * Handles a request to clear finished downloads by first asking the user to confirm in a modal
 * dialog shown through the drive window service. On the confirming button, the manual download
 * database drops its completed entries and a status-click business metric tagged Clear/Download is
 * recorded. Any other result only writes an information log entry. The database and logger are
 * touched only after the dialog task completes.
 */
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using Serilog;
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Clears completed items for download.
    /// Present a message box to the user and performs clearing.
    /// </summary>
    public class ClearCompletedDownloadsIntentHandler : AsyncIntentEventHandler<ClearCompletedDownloadsIntent>
    {
        private readonly IManualDownloadDatabase _db;
        private readonly IDriveWindowService _driveWindowService;
        private readonly ILogger _logger;

        /// <summary>
        /// [AllowNull] tells NullGuard not to inject its own check, so these explicit checks decide
        /// the outcome: each null argument raises ArgumentNullException naming that parameter.
        /// </summary>
        public ClearCompletedDownloadsIntentHandler([AllowNull]IManualDownloadDatabase db, [AllowNull]IDriveWindowService driveWindowService, [AllowNull]ILogger logger)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (driveWindowService == null)
            {
                throw new ArgumentNullException(nameof(driveWindowService));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _db = db;
            _driveWindowService = driveWindowService;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(ClearCompletedDownloadsIntent value)
        {
            var result = await _driveWindowService.ShowModalDialog(dialogService =>
                dialogService.ShowModalDialog(
                    Strings.clouddrive_desktop_statuswindow_clearcompletedconfirmationheader,
                    Strings.clouddrive_desktop_statuswindow_downloads_clearcompletedconfirmationtextmessage,
                    Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle,
                    Strings.clouddrive_desktop_cancel)
                ).ConfigureAwait(false);

            // Only the positive button clears; cancelling, closing the dialog or any other
            // DialogResult falls through to the log line and leaves the database as it was.
            if (result == DialogResult.PositiveActionClicked)
            {
                _db.ClearCompleted();
                App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "Clear", "Download");
            }
            else
            {
                _logger.Information("User canceled clear download history");
            }
        }
    }
}
