/*
 * Renders the sync row of the status popup from a view model over the global sync state, building
 * a new stats cell on every refresh. Each refresh cleans up the old cell and picks the faded or
 * error colour and an optional retry label from the state. It then hands the text, summary and two
 * commands to the new cell before invalidating the row.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.StatusPopup.Views;

namespace Amazon.CloudDrive.UI.StatusPopup.Widgets
{
    public class SyncStateRowView : TransferStateRowView<IGlobalSyncTransferState>
    {
        public SyncStateRowView(string identifier) : base(identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier), "[NullGuard] identifier is null.");
            }
        }

        /// <summary>
        /// Same as the backup row without the empty state, so a sync with no items still shows the
        /// normal stats.
        /// </summary>
        public override void RefreshView(TransferStateRowViewModel<IGlobalSyncTransferState> vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm), "[NullGuard] vm is null.");
            }
            // The previous cell is cleaned up before StatsView is replaced with a new one.
            CleanUp();

            var icon = Images.Assets[vm.StatusIcon];
            var statusText = vm.StatusText;

            // Faded is the default colour and stays whenever no retry applies, for example while a
            // sync is still running.
            NSColor actionTextColor = UIExtensions.FadedTextColor;

            string actionText = null;

            // Retry is offered only for completed or suspended syncs that have errors; otherwise
            // there is no action text.
            if (vm.GlobalState.Completed() && vm.GlobalState.WithErrors())
            {
                actionTextColor = UIExtensions.ErrorTextColor;
                actionText = Strings.clouddrive_desktop_login_ui_retry_button;
            }
            else if (vm.GlobalState.Suspended() && vm.GlobalState.WithErrors())
            {
                actionTextColor = UIExtensions.ErrorTextColor;
                actionText = Strings.clouddrive_desktop_login_ui_retry_button;
            }
            StatsView = new StatusPopupCell
            {
                Icon = icon,
                DetailsColor = actionTextColor
            };
            // The action callback is passed in every case; only actionText, which stays null
            // unless a retry applies, differs between states.
            StatsView.RefreshView(statusText, () => vm.OpenTabCommand.Execute(null), vm.GlobalState.ToStatusPopupSummary(), actionText, () => vm.ActionCommand.Execute(null));
            InvalidateView();
        }
    }
}
