/*
 * Base class for a status row that shows one transfer summary as a single StatusPopupCell. Each
 * RefreshView throws away the previous cell and its constraints through CleanUp, builds a new
 * cell, and attaches it through InvalidateView. When the global state has completed with errors,
 * the details text turns to the error color and a retry button is added. Clicking the text runs
 * OpenTabCommand, and the button runs ActionCommand.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public abstract class TransferStateRowView<TGlobalTransferState> : NSView where TGlobalTransferState : IGlobalTransferState
    {
        /// <summary>
        /// The constraints that attach the current StatsView, kept so CleanUp can remove exactly
        /// those.
        /// </summary>
        private NSLayoutConstraint[] _constraints;

        private TransferStateRowView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }

        protected TransferStateRowView(string identifier)
        {
            Identifier = identifier;
        }

        public virtual void RefreshView(TransferStateRowViewModel<TGlobalTransferState> vm)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            // Removes the previous cell first, so at most one cell is attached at a time.
            CleanUp();

            var backupTransferIconImage = Images.Assets[vm.StatusIcon];
            var backupTransferText = vm.StatusText;

            var detailsColor = UIExtensions.FadedTextColor;
            string buttonText = null;
            // The error styling and button apply only when GlobalState is set, completed and has
            // errors. Otherwise the faded color is used and buttonText stays null.
            if (vm.GlobalState != null && vm.GlobalState.Completed() && vm.GlobalState.WithErrors())
            {
                detailsColor = UIExtensions.ErrorTextColor;
                buttonText = Resources.Strings.clouddrive_desktop_login_ui_retry_button;
            }

            StatsView = new StatusPopupCell
            {
                Icon = backupTransferIconImage,
                DetailsColor = detailsColor
            };

            StatsView.RefreshView(
                backupTransferText,
                () =>
                {
                    vm.OpenTabCommand.Execute(null);
                },
                vm.GlobalState.ToStatusPopupSummary(),
                buttonText,
                () =>
                {
                    vm.ActionCommand.Execute(null);
                });

            InvalidateView();
        }

        /// <summary>
        /// Requires StatsView to be set; it adds the cell and the constraints that fill this view
        /// with it.
        /// </summary>
        protected void InvalidateView()
        {
            AddSubview(StatsView);
            _constraints = StatsView.FillingView(this);
            AddConstraints(_constraints);

            NeedsDisplay = true;
        }

        /// <summary>
        /// Works even when no cell exists yet, because each step checks for null.
        /// </summary>
        protected void CleanUp()
        {
            StatsView?.RemoveFromSuperview();
            StatsView?.Dispose();
            StatsView = null;
            if (_constraints != null)
            {
                RemoveConstraints(_constraints);
            }
            _constraints = null;
        }

        protected StatusPopupCell StatsView { get; set; }

        protected override void Dispose(bool disposing)
        {
            // Clean up any managed resources
            if (disposing)
            {
                CleanUp();
            }

            base.Dispose(disposing);
        }
    }

}
