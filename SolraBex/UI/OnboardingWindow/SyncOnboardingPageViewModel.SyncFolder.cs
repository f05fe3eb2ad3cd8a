using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public partial class SyncOnboardingPageViewModel
    {
        /// <summary>
        /// Creates the sync folder at SyncFolderPath. On failure the user is told and the page does
        /// not advance.
        /// </summary>
        private async Task<bool> CreateSyncFolder()
        {
            var created = false;
            try
            {
                created = await _syncFolder.Create(SyncFolderPath).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Creating the sync folder {SyncFolderPath} failed", SyncFolderPath);
            }

            if (!created)
            {
                await _dialogService.ShowWarning(Strings.clouddrive_desktop_onboarding_invalidsyncfolder_header,
                    Strings.clouddrive_desktop_onboarding_invalidsyncfolder_message).ConfigureAwait(false);
            }

            return created;
        }
    }
}
