/*
 * Shared drop flow for drag-and-drop options. OnDrop runs the subclass's DoOnDrop, and only if it
 * completes does it publish a FilesDroppedEvent carrying the number of dropped paths and the
 * subclass's MetricTagName. Subclasses call EnumerateOneTimeBackup to hand the paths to the
 * enumeration service for a one-time backup to a cloud node and to show a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.DriveWindow;
using ReactiveUI;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public abstract class BaseOption : ReactiveLiteObject, IDragDropOption
    {
        private readonly IEventService _eventService;
        private readonly IDriveWindowService _windowService;
        private readonly IEnumerationService _enumerationService;

        protected abstract string MetricTagName { get; }

        protected abstract Task DoOnDrop(IEnumerable<string?> paths);

        protected BaseOption(IEnumerationService enumerationService, IEventService eventService, IDriveWindowService windowService)
        {
            _eventService = eventService;
            _windowService = windowService;
            _enumerationService = enumerationService;
        }

        /// <summary>
        /// Any exception from DoOnDrop, including cancellation, is caught and logged at debug
        /// level. Callers never see drop failures, and no event is published for them.
        /// </summary>
        public async Task OnDrop(IEnumerable<string?> paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths", "[NullGuard] paths is null.");
            }
            try
            {
                await DoOnDrop(paths).ConfigureAwait(false);

                // It is intentional that we publish even with vast majority of drops being invalid, sometimes due to unmitigated usage
                // or other unforeseen issues. Those are still good indicators of successful UI interaction.
                var itemCount = paths.Count();

                // The count includes null entries, so three paths of which one is null publish 3.
                var @event = new FilesDroppedEvent(itemCount, MetricTagName);
                _eventService.Publish(@event);
            }
            catch (TaskCanceledException ex)
            {
                App.Logger.Debug(ex, "The drop operation was cancelled.");
            }
            catch (Exception ex)
            {
                App.Logger.Debug(ex, "The drop operation had an error.");
            }
        }

        /// <summary>
        /// Nothing here is awaited, so the enumeration service is called and the toast is shown
        /// with the path count before the already-completed task is returned.
        /// </summary>
        protected async Task EnumerateOneTimeBackup(IEnumerable<string?>? paths, string destinationNodeId)
        {
            _enumerationService.EnumerateOneTimeBackupUploadPaths(paths, destinationNodeId);
            _windowService.ShowToast(string.Format(Strings.clouddrive_desktop_hometab_uploadstarted_toast, paths.Count()));
        }
    }
}
