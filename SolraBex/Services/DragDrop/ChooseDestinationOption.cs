/*
 * Drop option that gets a destination node from the cloud node provider's picker and backs up the
 * dropped paths there, tagging the drop metric as "Selected".
 */
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow;
using JetBrains.Annotations;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.DragDrop
{
    [UsedImplicitly]
    public class ChooseDestinationOption : BaseOption
    {
        private readonly ICloudNodeProvider _cloudNodeProvider;
        
        public ChooseDestinationOption(IEnumerationService enumerationService, IEventService eventService, ICloudNodeProvider cloudNodeProvider, IDriveWindowService windowService) : base(enumerationService, eventService, windowService)
        {
            // The base constructor has already stored these arguments by the time these checks
            // run; a null still aborts construction.
            if (enumerationService == null)
            {
                throw new ArgumentNullException("enumerationService", "[NullGuard] enumerationService is null.");
            }
            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }
            if (cloudNodeProvider == null)
            {
                throw new ArgumentNullException("cloudNodeProvider", "[NullGuard] cloudNodeProvider is null.");
            }
            if (windowService == null)
            {
                throw new ArgumentNullException("windowService", "[NullGuard] windowService is null.");
            }
            _cloudNodeProvider = cloudNodeProvider;
        }

        protected override string MetricTagName => "Selected";

        protected override async Task DoOnDrop(IEnumerable<string?>? paths)
        {
            // If the picker yields nothing, NodeIdFromPicker throws and the backup is never
            // started.
            var nodeId = await NodeIdFromPicker().ConfigureAwait(false);
            await EnumerateOneTimeBackup(paths, nodeId).ConfigureAwait(false);
        }
        
        private async Task<string> NodeIdFromPicker()
        {
            // FirstOrDefaultAsync takes the first value the picker emits, or null if it completes
            // without one.
            var targetNodeId = await _cloudNodeProvider.PickNode()
                                                       .FirstOrDefaultAsync();
            // Null and empty ids are both treated as a cancelled pick. The TaskCanceledException
            // is caught by OnDrop, which logs it and skips the FilesDroppedEvent.
            if (string.IsNullOrEmpty(targetNodeId))
            {
                throw new TaskCanceledException("No node was selected from the picker.");
            }
            return targetNodeId;
        }
    }
}
