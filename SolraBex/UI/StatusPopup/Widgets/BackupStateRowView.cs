/*
 * Renders the backup row of the status popup. RefreshView throws away the previous cell and builds
 * a new StatusPopupCell every time. When the backup stats count no items, it shows a gray "no
 * backups" cell with a start-backup call to action. Otherwise it shows the view model's status
 * icon and text, a summary, and a retry action in the error color when backups completed or were
 * suspended with errors. Both paths call CleanUp before building the cell and InvalidateView after
 * it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using System.Reactive;
using Amazon.CloudDrive.UI;

namespace Amazon.CloudDrive.UI.StatusPopup.Widgets
{
    public class BackupStateRowView : TransferStateRowView<IGlobalBackupTransferState>
    {
        /// <summary>
        /// Static, so the icon is loaded once and shared by every row instance.
        /// </summary>
        private static readonly NSImage _noBackupsIcon = Images.Assets[ImageType.BackupGray18];

        /// <summary>
        /// The base constructor receives identifier before this null check runs.
        /// </summary>
        public BackupStateRowView(string identifier) : base(identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier), "[NullGuard] identifier is null.");
            }
        }

        public override void RefreshView(TransferStateRowViewModel<IGlobalBackupTransferState> vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm), "[NullGuard] vm is null.");
            }
            // A TotalCount of zero selects the empty state. Both the start-backup call to action
            // and the retry action run ActionCommand.
            if (vm.GlobalState.Stats.TotalCount == default)
            {
                CleanUp();
                StatsView = new StatusPopupCell {Icon = _noBackupsIcon};
                StatsView.RefreshView(
                    statusText: Strings.clouddrive_desktop_statuspopup_nobackups,
                    statusAction: null,
                    statusDetailText: null,
                    ctaText: Strings.clouddrive_desktop_onboarding_startbackup,
                    cta: () => vm.ActionCommand.Execute(null));
                InvalidateView();
                return;
            }
            CleanUp();

            var icon = Images.Assets[vm.StatusIcon];
            var statusText = vm.StatusText;

            // Unless one of the error cases below applies, the details use the faded color and
            // there is no action text.
            NSColor actionTextColor = UIExtensions.FadedTextColor;

            string actionText = null;

            // Both error cases produce the same retry text and color. A completed or suspended
            // state without errors gets no action.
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
            // Clicking the status text opens the tab through OpenTabCommand. The action link runs
            // ActionCommand.
            StatsView.RefreshView(statusText, () => vm.OpenTabCommand.Execute(null), vm.GlobalState.ToStatusPopupSummary(), actionText, () => vm.ActionCommand.Execute(null));
            InvalidateView();
        }
    }
}
