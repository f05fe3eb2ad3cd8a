/*
 * Runs the new-folder sheet. It builds a CreateCloudFolderView and subscribes to its buttons. On
 * Create it validates the trimmed name, asks the storage service to create the folder under the
 * given parent and registers the result with selective sync. It then closes the sheet and
 * publishes the new node ID on FolderCreation. On failure it shows a status message and leaves the
 * sheet open.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ReactiveUI;
using Splat;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    /// <summary>
    /// Since there is no backing model, since it's really simple.
    /// </summary>
    public class CreateCloudFolderViewController : NSViewController
    {
        /// <summary>
        /// Holds both button subscriptions, so Dispose can release them together.
        /// </summary>
        private CompositeDisposable _scope;
        private readonly ICloudDriveStorageService _storageService;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly string _parentNodeId;
        /// <summary>
        /// Emits the node ID of each folder created; it is nulled in Dispose.
        /// </summary>
        private Subject<string> _folderCreationSubject;

        public IObservable<string> FolderCreation => _folderCreationSubject;
        /// <summary>
        /// Hides the base View with a typed cast, which holds because the constructor assigns a
        /// CreateCloudFolderView.
        /// </summary>
        public new CreateCloudFolderView View => (CreateCloudFolderView)base.View;

        public CreateCloudFolderViewController(string parentNodeId)
        {
            if (parentNodeId == null) throw new ArgumentNullException(nameof(parentNodeId));

            _folderCreationSubject = new Subject<string>();
            // Both services are resolved once from the Splat locator when the controller is
            // constructed.
            _storageService = Locator.Current.GetService<ICloudDriveStorageService>();
            _selectiveSyncService = Locator.Current.GetService<ISelectiveSyncService>();

            _parentNodeId = parentNodeId;
            // The view must be assigned before WireEvents, because WireEvents reads the view's
            // click observables.
            base.View = new CreateCloudFolderView();
            WireEvents();
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();
            View.CreateClicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Create())
                .WithScope(_scope);
            View.CancelClicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Close())
                .WithScope(_scope);
        }

        private async Task Create()
        {
            // Trimmed first, so for example "  Photos " becomes "Photos" before validation and
            // creation.
            var folderName = View.FolderName.Trim();

            // On invalid input the method returns before the spinner starts, with the message
            // already set by ValidateInput.
            if (!ValidateInput(folderName))
            {
                return;
            }

            View.Loading(true);

            try
            {
                var folderNode = await _storageService.CreateFolder(folderName, _parentNodeId);

                _selectiveSyncService.UpdateNode(folderNode, false, ExcludedFolderReason.ManualUpload);

                // The sheet is closed before the node ID is published, so subscribers see the
                // event after the sheet is gone.
                InvokeOnMainThread(() =>
                {
                    Close();
                    _folderCreationSubject.OnNext(folderNode.NodeId);
                });
            }
            catch (Exception e)
            {
                // A node conflict shows the name-conflict message and any other error shows the
                // generic one. The sheet stays open either way.
                var error = e.ToTransferError();
                App.Logger.Error(e, $"Failed to create a folder with name: {folderName} under parent node-id {_parentNodeId} | TransferError: {error}");

                InvokeOnMainThread(() => View.StatusLabelText = error == TransferError.CloudDriveNodeConflict 
                    ? Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errornameconflict 
                    : Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errorgeneric);
            }
            finally
            {
                // Runs after success and after failure; Loading makes its own hop to the main
                // thread.
                View.Loading(false);
            }
        }

        private void Close()
        {
            // Ends the sheet if the window was presented as one, then closes the window.
            View.Window?.SheetParent?.EndSheet(View.Window);
            View.Window?.Close();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: blank name, then length, then invalid
        /// characters. A name that is both too long and contains invalid characters reports only
        /// the length message.
        /// </summary>
        private bool ValidateInput(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                View.StatusLabelText = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errornoinput;
                return false;
            }

            if (folderName.Length > Constants.MaxFolderNameLength)
            {
                View.StatusLabelText = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errornametoolong;
                return false;
            }

            if (folderName.IndexOfAny(Constants.InvalidCloudDriveFolderNameCharacters) != -1)
            {
                View.StatusLabelText = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_errorinvalidcharacters;
                return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _folderCreationSubject?.Dispose();
            }

            // Both fields are nulled whether or not disposing is true.
            _scope = null;
            _folderCreationSubject = null;

            base.Dispose(disposing);
        }
    }
}
