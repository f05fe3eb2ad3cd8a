/*
 * Supplies the sync row of the status popup: the sync tab and its Syncing filter, the sync icon
 * and texts, and two overridden base hooks. The action hook only reacts to a retry call-to-action,
 * publishing a retry intent for failed sync items and recording one health metric. The status hook
 * repeats the base checks and adds two branches for a suspended state.
 */
using System;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public sealed class SyncStateRowViewModel
        : TransferStateRowViewModel<IGlobalSyncTransferState>
    {
        #region Fields

        /// <summary>
        /// Static, so the value exists before any constructor runs; the base constructor reads
        /// TransferringIcon before this class's constructor body executes.
        /// </summary>
        private static readonly ImageType _transferringIcon = ImageType.SyncBlue;

        #endregion

        #region Constructor

        public SyncStateRowViewModel(IGlobalSyncTransferState syncTransferState, IEventService eventService)
            : base(syncTransferState, eventService)
        {
            if (syncTransferState == null) throw new ArgumentNullException("syncTransferState", "[NullGuard] syncTransferState is null.");
            if (eventService == null) throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
        }

        #endregion

        #region Base overrides

        protected override Screen TabType => Screen.Sync;

        protected override TransferItemFilter TabFilter => TransferItemFilter.Syncing;

        protected override ImageType TransferringIcon => _transferringIcon;

        protected override string TransferringText => Strings.clouddrive_desktop_statuspopup_syncing;

        protected override string CompletedText => Strings.clouddrive_desktop_statuspopup_synccomplete;

        /// <summary>
        /// The base ExecuteAction calls this inside Task.Run, so it runs on a thread-pool thread.
        /// It does nothing unless the base rule picked RetryErrored, which means failures and
        /// nothing in progress or queued.
        /// </summary>
        protected override void Action()
        {
            if (ActionType != CallToAction.RetryErrored) return;
            EventService.Publish(new RetryFailedSyncItemsIntent());
            // Adds a counter value of 1 under the Sync transfer-mode pivot each time a retry is
            // published.
            App.AddHealthMetricWithPivot(
                counterName: HealthMetrics.CallToAction.RetryErrored,
                pivotName: Pivots.TransferMode.Sync,
                counterValue: 1,
                level: LogEventLevel.Information);
        }

        /// <summary>
        /// Branches are tried in order and the first match wins, so Completed is checked before
        /// Pending and Pending before Suspended. A state that matches no branch keeps its previous
        /// icon and text.
        /// </summary>
        protected override void UpdateStatusIconAndText()
        {
            var state = GlobalState;

            if (state.Completed() && state.WithoutErrors())
            {
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
            }
            else if (state.Completed() && state.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
            }
            else if (state.Pending())
            {
                StatusIcon = TransferringIcon;
                StatusText = TransferringText;
            }
            else if (state.Suspended() && state.WithoutErrors())
            {
                // A suspended run shows the completed icon and completed text, just as a finished
                // run does.
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
            }
            else if (state.Suspended() && state.WithErrors())
            {
                // A suspended run with errors shows the error icon but still uses the completed
                // text.
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
            }
        }

        #endregion
    }
}
