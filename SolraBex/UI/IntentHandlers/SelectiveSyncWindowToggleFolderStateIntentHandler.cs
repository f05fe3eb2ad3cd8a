/*
 * Turns a select-all or clear-all intent into a single bulk call on the selective sync window's
 * view model, counting each toggle as a business metric.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SelectiveSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class SelectiveSyncWindowToggleFolderStateIntentHandler : IntentEventHandler<SelectiveSyncWindowToggleFolderStateIntent>
    {
        private readonly ISelectiveSyncWindowService _selectiveSyncWindow;

        /// <summary>
        /// A null window service fails construction here, so Execute can use it without its own
        /// check.
        /// </summary>
        public SelectiveSyncWindowToggleFolderStateIntentHandler([NotNull] ISelectiveSyncWindowService selectiveSyncWindow)
        {
            if (selectiveSyncWindow == null)
                throw new ArgumentNullException(nameof(selectiveSyncWindow), $"[NullGuard] {nameof(selectiveSyncWindow)} is null.");

            _selectiveSyncWindow = selectiveSyncWindow;
        }

        /// <summary>
        /// Selects or clears every folder in the open selective sync view model in one step, and
        /// records one metric for each direction.
        /// </summary>
        protected override void Execute(SelectiveSyncWindowToggleFolderStateIntent intent)
        {
            // SelectAll picks the direction: false means clear every folder, not leave them
            // unchanged.
            if (intent.SelectAll) {
                _selectiveSyncWindow.SelectiveSyncWindowViewModel.SelectAllFolders();
                // The metric follows the view model call, so if that call throws, no count is
                // recorded.
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncSelectAll, 1);
            } else {
                _selectiveSyncWindow.SelectiveSyncWindowViewModel.UnselectAllFolders();
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncDeselectAll, 1);
            }
        }
    }
}
