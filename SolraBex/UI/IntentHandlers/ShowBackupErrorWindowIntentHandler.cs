/*
 * Handles the show-backup-error-window intent by asking the backup error window service to show
 * the window for the id carried in the intent.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowBackupErrorWindowIntentHandler : IntentEventHandler<ShowBackupErrorWindowIntent>
    {
        /// <summary>
        /// Set once in the constructor. A null service is rejected there with
        /// ArgumentNullException.
        /// </summary>
        private IBackupErrorWindowService _backupErrorWindowService;

        public ShowBackupErrorWindowIntentHandler([AllowNull]IBackupErrorWindowService backupErrorWindowService)
        {
            _backupErrorWindowService =
                backupErrorWindowService ?? throw new ArgumentNullException(nameof(backupErrorWindowService));
        }

        protected override void Execute([AllowNull]ShowBackupErrorWindowIntent value)
        {
            _backupErrorWindowService.Show(value.Id);
        }
    }
}
