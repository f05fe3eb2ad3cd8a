/*
 * A view controller that shows an EmptyStateView and runs the view model's OpenGetStartedCommand
 * each time the view's GetStarted stream emits. The view and its one subscription are created in
 * the constructor, and the subscription is ended in Dispose.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    using AppKit;
    using DesktopBackup;
    using ReactiveUI;
    using System;

    /// <inheritdoc />
    /// <summary>
    /// NSViewController for empty backup state that prompts users to get started with backups.
    /// </summary>
    public class EmptyStateViewController : NSViewController
    {
        private readonly EmptyBackupStateViewModel _viewModel;

        private IDisposable _getStarted;

        public EmptyStateViewController(EmptyBackupStateViewModel viewModel)
        {
            // A null view model throws before any view is built.
            this._viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            this.View = new EmptyStateView();
            this.WireEvents();
        }

        /// <summary>
        /// The cast succeeds because the constructor always assigns an EmptyStateView to View.
        /// </summary>
        private EmptyStateView TypedView => (EmptyStateView)this.View;

        private void WireEvents()
        {
            // Each emission runs the command with a null parameter. No scheduler is applied here,
            // so it runs on whichever thread the stream emits on.
            this._getStarted = this.TypedView.GetStarted.Subscribe(_ => this._viewModel.OpenGetStartedCommand.Execute(null));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._getStarted?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
