/*
 * A view controller that owns an AddBackupItemView and turns its clicks into runs of the backup
 * screen's AddScheduledBackupCommand. The click subscription is made once in the constructor and
 * disposed together with the view.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    using System;
    using System.Reactive.Linq;
    using DesktopBackup;
    using AppKit;
    using ReactiveUI;

    /// <inheritdoc />
    /// <summary>
    /// NSViewController for the AddBackupItemView.
    /// </summary>
    public class AddBackupItemViewController : NSViewController
    {
        private readonly IDisposable _clickSubscription;

        public AddBackupItemViewController(BackupScreenViewModel backupScreenViewModel)
        {
            if (backupScreenViewModel == null)
            {
                throw new ArgumentNullException(nameof(backupScreenViewModel));
            }

            // The base View is set first; the typed View property below is then filled from it, so
            // both refer to the same instance.
            base.View = new AddBackupItemView();

            // Need this property for Intellisense, because the superclass View property returns NSView instead of the typed view.
            this.View = base.View as AddBackupItemView;

            // Clicks are moved onto ReactiveUI's main-thread scheduler before the command runs
            // with a null parameter. The subscription lasts until Dispose.
            this._clickSubscription = this.View.OnClicked.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { backupScreenViewModel.AddScheduledBackupCommand.Execute(null); });
        }

        public new AddBackupItemView View { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._clickSubscription?.Dispose();
                this.View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
