/*
 * Asks the user once whether photos that may duplicate Apple Photos uploads should still be
 * uploaded, and stores the answer in customer settings. The handler returns at once. A background
 * task waits for the drive window to be open, shows a modal inside it and saves the choice. A lock
 * field keeps overlapping intents from starting a second wait. The seen flag is set after any
 * answer, so later intents return before taking the lock.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowPromptForApplePhotosDuplicatesIntentHandler
        : IntentEventHandler<ShowPromptForApplePhotosDuplicatesIntent>
    {
        private readonly IDriveWindowService _driveWindowService;
        private readonly ICustomerSettings _customerSettings;
        private readonly IManualUploadDatabase _manualUploadDatabase;

        /// <summary>
        /// Taken in Execute and released by the background work, both in the prompt method's
        /// finally block and again in the continuation if it is still held.
        /// </summary>
        private long _handlerLock;

        public ShowPromptForApplePhotosDuplicatesIntentHandler([AllowNull]IDriveWindowService driveWindowService,
            [AllowNull]ICustomerSettings customerSettings, [AllowNull]IManualUploadDatabase manualUploadDatabase)
        {
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            _manualUploadDatabase = manualUploadDatabase ?? throw new ArgumentNullException(nameof(manualUploadDatabase));
        }

        protected override void Execute([AllowNull]ShowPromptForApplePhotosDuplicatesIntent value)
        {
            if (_customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt)
            {
                return;
            }
            
            if (Interlock.TryLock(ref _handlerLock))
            {
                // The task from Task.Run is not awaited, so Execute returns before the prompt
                // appears. The continuation logs any exception the prompt task ends with.
                Task.Run(() => WaitAndPromptForApplePhotosDuplicates().ContinueWith(t =>
                {
                    // The continuation checks before unlocking because the finally block in the
                    // prompt method normally releases the lock first.
                    if (Interlock.IsLocked(ref _handlerLock))
                    {
                        Interlock.Unlock(ref _handlerLock);    
                    }
                    if (t.Exception != null)
                    {
                        App.Logger.Error(t.Exception, "An error occurred while waiting to prompt for iOS duplicates.");
                    }
                }));
            }
        }

        private async Task WaitAndPromptForApplePhotosDuplicates()
        {
            try
            {
                if (!_driveWindowService.IsOpen)
                {
                    // When the window is closed, this waits for its next opening so the modal has
                    // a window to attach to.
                    await _driveWindowService.WindowOpened.FirstAsync();
                }

                var dialogResult = await _driveWindowService.ShowModalDialog(ds =>
                        ds.ShowModalDialog(
                            Strings.clouddrive_desktop_iosdedupeprompt_header,
                            Strings.clouddrive_desktop_iosdedupeprompt_information,
                            Strings.clouddrive_desktop_skip,
                            Strings.clouddrive_desktop_keep))
                    .ConfigureAwait(false);

                // Set before the answer is examined, so whichever button is chosen, the prompt is
                // not shown again.
                _customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt = true;

                // A negative answer turns duplicate filtering off and requeues uploads that were
                // ignored as possible conflicts with iOS uploads.
                if (dialogResult == DialogResult.NegativeActionClicked)
                {
                    _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary = false;
                    _manualUploadDatabase.RetryIgnoredDueToPotentialConflictsWithiOSUploads();
                    App.AddBusinessMetric(BusinessMetrics.IosHeicDedupePromptDesktopAndIos);
                }
                else
                {
                    _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary = true;
                    App.AddBusinessMetric(BusinessMetrics.IosHeicDedupePromptIosOnly);
                }
            }
            finally
            {
                Interlock.Unlock(ref _handlerLock);
            }
        }
    }
}
