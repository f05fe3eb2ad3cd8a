/*
 * Handles the retry intent for failed sync items by asking the sync database to move every item in
 * the error state back to waiting. From there the sync process can pick those items up again.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class RetryFailedSyncItemsIntentHandler : IntentEventHandler<RetryFailedSyncItemsIntent>
    {
        private readonly IFilesSyncDatabase _syncDatabase;

        public RetryFailedSyncItemsIntentHandler([NotNull] IFilesSyncDatabase syncDatabase)
        {
            if (syncDatabase == null)
                throw new ArgumentNullException(nameof(syncDatabase), @"[NullGuard] syncDatabase is null.");

            _syncDatabase = syncDatabase;
        }

        protected override void Execute(RetryFailedSyncItemsIntent value)
        {
            // A single database call, with no filtering or per-item handling in this handler.
            _syncDatabase.ResetErroredToWaiting();
        }
    }
}
