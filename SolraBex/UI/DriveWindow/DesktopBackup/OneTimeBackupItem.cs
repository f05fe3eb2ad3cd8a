/*
 * Represents the single one-time (manual upload) backup in the backup list. It wraps that backup's
 * transfer state and builds a status view model from it. The item owns both objects: disposing the
 * item disposes them as well.
 */
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class OneTimeBackupItem : ReactiveLiteObject, IBackupItem
    {
        bool _selected;

        public OneTimeBackupItem(IBackupTransferState state, IAppStatus appStatus)
        {
            Guard.ArgumentNotNull(state, nameof(state));
            Guard.ArgumentNotNull(appStatus, nameof(appStatus));
            
            State = state;
            StatusViewModel = new OneTimeBackupItemStatusViewModel(state, appStatus);
        }

        public string Name => Strings.clouddrive_desktop_backup_onetimebackupitem_title;

        /// <summary>
        /// This fixed id is what other code compares against to tell the one-time item apart from
        /// scheduled items.
        /// </summary>
        public string ScheduleId => "ManualUpload";

        public BackupItemStatusViewModel StatusViewModel { get; }

        public bool IsScheduledBackup => false;

        public IBackupTransferState State { get; }

        public bool Selected
        {
            get { return _selected; }
            set { this.RaiseAndSetIfChanged(ref _selected, value); }
        }

        /// <summary>
        /// The status view model is disposed before the transfer state it was built from.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StatusViewModel?.Dispose();
                State?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
