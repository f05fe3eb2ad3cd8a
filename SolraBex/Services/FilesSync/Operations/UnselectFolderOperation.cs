/*
 * Removes a cloud folder from selective sync. InternalRun does no work. PersistAsync marks
 * CloudNode unselected with the reason given at construction and publishes a settings-changed
 * event. Persist throws, so PersistAsync is the only persistence path, and it does not call the
 * inherited Persist.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public class UnselectFolderOperation : Operation, IRequiresAsyncPersist
    {
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IEventService _eventService;
        /// <summary>
        /// Reason passed along when the folder is marked unselected.
        /// </summary>
        private readonly ExcludedFolderReason _excludedFolderReason;

        public UnselectFolderOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger,
            ISelectiveSyncService selectiveSyncService,
            IEventService eventService,
            ExcludedFolderReason excludedFolderReason)
            : base(filesSyncDatabase, logger)
        {
            _selectiveSyncService = selectiveSyncService;
            _eventService = eventService;
            _excludedFolderReason = excludedFolderReason;
        }

        protected override Task<bool> InternalRun(ISyncContext context,
            CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public override bool Persist()
        {
            throw new NotSupportedException();
        }

        public async Task<bool> PersistAsync()
        {
            bool result = await _selectiveSyncService.UpdateNode(CloudNode, false, _excludedFolderReason)
                .ConfigureAwait(false);
            // The event is published whether or not the update succeeded, and only the update's
            // result is returned.
            _eventService.Publish(new SyncSettingsChangedEvent());
            return result;
        }
    }
}
