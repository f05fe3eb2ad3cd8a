/*
 * Drop option that backs up the dropped paths to a fixed default destination, looked up or created
 * through the backup path mapper, and tags the drop metric as "Default".
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.DragDrop
{
    [UsedImplicitly]
    public class DefaultFolderBackupOption : BaseOption
    {
        private readonly IBackupPathMapper _backupPathMapper;

        public DefaultFolderBackupOption(IEnumerationService enumerationService,
                                         IBackupPathMapper backupPathMapper,
                                         IEventService eventService,
                                         IDriveWindowService windowService) : base(enumerationService, eventService, windowService)
        {
            if (enumerationService == null)
            {
                throw new ArgumentNullException("enumerationService", "[NullGuard] enumerationService is null.");
            }
            if (backupPathMapper == null)
            {
                throw new ArgumentNullException("backupPathMapper", "[NullGuard] backupPathMapper is null.");
            }
            if (eventService == null)
            {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }
            if (windowService == null)
            {
                throw new ArgumentNullException("windowService", "[NullGuard] windowService is null.");
            }
            _backupPathMapper = backupPathMapper;
        }

        protected override string MetricTagName => "Default";

        protected override async Task DoOnDrop(IEnumerable<string?>? paths)
        {
            // The destination is resolved on every drop; the node id is not cached between drops.
            var nodeId = await GetDefaultNodeId().ConfigureAwait(false);
            await EnumerateOneTimeBackup(paths, nodeId).ConfigureAwait(false);
        }

        private async Task<string> GetDefaultNodeId()
        {
            // A failure here propagates out of DoOnDrop and is logged by OnDrop as a drop error,
            // so no enumeration, toast or event follows.
            var defaultLocation = await _backupPathMapper.GetOrCreateBackupDestination(Constants.DefaultDragDropDestination).ConfigureAwait(false);
            return defaultLocation.NodeId;
        }

    }
}
