/*
 * Hosts the restore tab, switching between a restore-type chooser, the transfer list, and folder
 * or album pickers layered over them. Both fixed child views fill the tab, and the view model's
 * TabState decides which is visible: EmptyState shows the chooser and MainTab shows the transfer
 * list. The chooser's buttons open a picker whose subscriptions live in a separate scope that is
 * disposed when the picker closes. Tab-level subscriptions live in _scope until the controller is
 * disposed. A picker closes when its download starts or on cancel; closing clears ForceEmptyState
 * and resets the chooser's visibility from TabState.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using Foundation;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class RestoreTabItemViewController : NSViewController
    {
        /// <summary>
        /// Tag sent with the business metric when the album picker opens.
        /// </summary>
        private const string _eventTag = "AlbumPicker";

        private readonly RestoreTabViewModel _restoreTabViewModel;
        /// <summary>
        /// Fetched from the service locator the first time either picker opens, then shared by both
        /// pickers.
        /// </summary>
        private CloudDriveDownloadViewModel _restorePickerViewModel;
        /// <summary>
        /// Holds the tab-level subscriptions made in WireEvents; it is disposed only in Dispose.
        /// </summary>
        private CompositeDisposable _scope = null;
        /// <summary>
        /// Holds only the subscriptions of the picker currently shown; it is replaced on each open
        /// and disposed on close.
        /// </summary>
        private CompositeDisposable _cloudPickerScope = null;

        private ChooseRestoreTypeViewController _chooseRestoreTypeViewController = null;
        private RestoreTransferItemsViewController _restoreTabMainViewController = null;
        private FolderPickerViewController _folderPickerViewController = null;
        private AlbumPickerViewController _albumPickerViewController = null;

        private NSView _chooseRestoreTypeView = null;
        private NSView _mainView = null;

        /// <summary>
        /// Edge constraints of the open picker's view; the field is cleared on close, while
        /// removing the view from its superview takes the constraints out of the layout.
        /// </summary>
        private NSLayoutConstraint[] _cloudPickerConstraints = null;

        public RestoreTabItemViewController(RestoreTabViewModel restoreTabViewModel)
        {
            _restoreTabViewModel = restoreTabViewModel ?? throw new ArgumentNullException(nameof(restoreTabViewModel));
            Initialize();
        }

        private void Initialize()
        {
            View = new DriveTabItemView { Identifier = nameof(RestoreTabItemViewController) };

            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            _chooseRestoreTypeViewController = new ChooseRestoreTypeViewController(_restoreTabViewModel);
            _chooseRestoreTypeView = _chooseRestoreTypeViewController.View;

            _restoreTabMainViewController = new RestoreTransferItemsViewController(_restoreTabViewModel);
            _mainView = _restoreTabMainViewController.View;

            View.AddSubview(_chooseRestoreTypeView);
            // The main view is added after the chooser, so it sits on top; both cover the tab
            // fully, so the Hidden flags decide which one is seen.
            View.AddSubview(_mainView);

            // Each child is pinned to the tab's top-leading corner with the tab's width and
            // height, so the two overlap exactly.
            View.AddConstraints(
                // _chooseRestoreTypeView
                NSLayoutConstraint.Create(_chooseRestoreTypeView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_chooseRestoreTypeView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_chooseRestoreTypeView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, View, NSLayoutAttribute.Width, 1f, 0f),
                NSLayoutConstraint.Create(_chooseRestoreTypeView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, View, NSLayoutAttribute.Height, 1f, 0f),

                // _mainView
                NSLayoutConstraint.Create(_mainView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_mainView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_mainView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, View, NSLayoutAttribute.Width, 1f, 0f),
                NSLayoutConstraint.Create(_mainView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, View, NSLayoutAttribute.Height, 1f, 0f)
            );
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // StartWith pushes the current state at once so visibility is correct before the first
            // change, and ObserveOn keeps the Hidden updates on the main thread.
            _restoreTabViewModel
                .ObservableForPropertyValue(x => x.TabState)
                .StartWith(_restoreTabViewModel.TabState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(tabState =>
                {
                    // A state that is neither EmptyState nor MainTab hides both views.
                    _chooseRestoreTypeView.Hidden = tabState != DriveWindowTabState.EmptyState;
                    _mainView.Hidden = tabState != DriveWindowTabState.MainTab;
                })
                .WithScope(_scope);

            _chooseRestoreTypeViewController.DownloadFilesAndFoldersButton
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ShowFolderPicker();
                    // The chooser is hidden directly, regardless of TabState, so the picker is the
                    // only visible content.
                    _chooseRestoreTypeView.Hidden = true;
                })
                .WithScope(_scope);

            // The null-conditional skips the subscription when the chooser exposes no album
            // button.
            _chooseRestoreTypeViewController.DownloadAlbumsButton
                ?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ShowAlbumPicker();
                    _chooseRestoreTypeView.Hidden = true;
                })
                .WithScope(_scope);

            // Only sets the flag on the view model; no view is changed here.
            _restoreTabMainViewController.DownloadMoreClicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _restoreTabViewModel.ForceEmptyState = true)
                .WithScope(_scope);
        }

        private void ShowAlbumPicker()
        {
            App.AddHealthMetric(HealthMetrics.WindowOpened.AlbumPicker);
            App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, _eventTag);

            // A new scope is made on every open, and the picker subscriptions below are tied to it
            // so closing drops them.
            _cloudPickerScope = new CompositeDisposable();
            _restorePickerViewModel = _restorePickerViewModel ?? Locator.Current.GetService<CloudDriveDownloadViewModel>();

            // The controller is reused if it still exists; CloseAlbumPicker sets it to null, so
            // the next open builds a fresh one.
            _albumPickerViewController = _albumPickerViewController ?? new AlbumPickerViewController(_restorePickerViewModel.AlbumPickerViewModel)
            {
                PickerTitle = Strings.clouddrive_desktop_restore_selectalbum,
                PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_downloadbutton
            };

            _albumPickerViewController.PrimaryButtonClicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    var downloadLocation = _restoreTabViewModel.GetDownloadLocation();
                    // A null or empty location returns early and leaves the picker open.
                    if (string.IsNullOrEmpty(downloadLocation)) return;

                    var downloadAlbumStarted = _restoreTabViewModel.StartAlbumDownload(_restorePickerViewModel, downloadLocation);

                    // If the download does not start, the picker stays open so the user can try
                    // again or cancel.
                    if (downloadAlbumStarted)
                    {
                        CloseAlbumPicker();
                    }
                })
                .WithScope(_cloudPickerScope);

            _albumPickerViewController.CancelClicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => CloseAlbumPicker())
                .WithScope(_cloudPickerScope);

            // Pins all four edges so the picker covers the whole tab; being added last, it sits
            // above both fixed children.
            _cloudPickerConstraints = new[]
            {
                NSLayoutConstraint.Create(_albumPickerViewController.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_albumPickerViewController.View, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_albumPickerViewController.View, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_albumPickerViewController.View, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
            };

            View.AddSubview(_albumPickerViewController.View);
            View.AddConstraints(_cloudPickerConstraints);
        }

        private void ShowFolderPicker()
        {
            _cloudPickerScope = new CompositeDisposable();
            _restorePickerViewModel = _restorePickerViewModel ?? Locator.Current.GetService<CloudDriveDownloadViewModel>();

            _folderPickerViewController = _folderPickerViewController ?? new FolderPickerViewController(_restorePickerViewModel.CloudDrivePickerViewModel)
            {
                PickerTitle = Strings.clouddrive_desktop_statuswindow_emptystate_download_folderdownloadheader,
                PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_downloadbutton,
                CanCreateNewFolders = false
            };

            // Same flow as the album picker: no location, or a download that does not start,
            // leaves the picker open.
            _folderPickerViewController.PrimaryButtonClicked
                .Subscribe(_ =>
                {
                    var downloadLocation = _restoreTabViewModel.GetDownloadLocation();
                    if (string.IsNullOrEmpty(downloadLocation)) return;

                    var downloadFolderStarted = _restoreTabViewModel.StartFolderDownload(_restorePickerViewModel, downloadLocation);

                    if (downloadFolderStarted)
                    {
                        CloseFolderPicker();
                    }
                })
                .WithScope(_cloudPickerScope);

            _folderPickerViewController.CancelClicked
                .Subscribe(_ => CloseFolderPicker())
                .WithScope(_cloudPickerScope);

            _cloudPickerConstraints = new[]
            {
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_folderPickerViewController.View, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0)
            };

            View.AddSubview(_folderPickerViewController.View);
            View.AddConstraints(_cloudPickerConstraints);
        }

        private void CloseAlbumPicker()
        {
            // The scope is disposed first so the button subscriptions stop before the controller
            // they observe is disposed.
            _cloudPickerScope?.Dispose();
            _cloudPickerScope = null;

            _albumPickerViewController?.View?.RemoveFromSuperview();
            _albumPickerViewController?.Dispose();
            _albumPickerViewController = null;

            _cloudPickerConstraints = null;

            // Clears the forced empty state, then sets the chooser's visibility from TabState
            // directly, undoing the Hidden = true set when the picker opened.
            _restoreTabViewModel.ForceEmptyState = false;
            _chooseRestoreTypeView.Hidden = _restoreTabViewModel.TabState != DriveWindowTabState.EmptyState;
        }

        /// <summary>
        /// Mirrors CloseAlbumPicker for the folder picker; both share _cloudPickerScope and
        /// _cloudPickerConstraints, since the chooser is hidden while either picker is open.
        /// </summary>
        private void CloseFolderPicker()
        {
            _cloudPickerScope?.Dispose();
            _cloudPickerScope = null;

            _folderPickerViewController?.View?.RemoveFromSuperview();
            _folderPickerViewController?.Dispose();
            _folderPickerViewController = null;

            _cloudPickerConstraints = null;

            _restoreTabViewModel.ForceEmptyState = false;
            _chooseRestoreTypeView.Hidden = _restoreTabViewModel.TabState != DriveWindowTabState.EmptyState;
        }

        protected override void Dispose(bool disposing)
        {
            // Child controllers and views are disposed only when disposing is true, but the fields
            // are set to null in either case.
            if (disposing)
            {
                _restoreTabMainViewController?.Dispose();
                _chooseRestoreTypeViewController?.Dispose();

                // A picker that is still open is detached from the view before its controller is
                // disposed.
                _folderPickerViewController?.View?.RemoveFromSuperview();
                _folderPickerViewController?.Dispose();

                _albumPickerViewController?.View?.RemoveFromSuperview();
                _albumPickerViewController?.Dispose();

                _chooseRestoreTypeView?.Dispose();
                _mainView?.Dispose();
                // Ends the TabState, chooser-button and download-more subscriptions made in
                // WireEvents.
                _scope?.Dispose();
            }

            _restoreTabMainViewController = null;
            _chooseRestoreTypeViewController = null;
            _folderPickerViewController = null;
            _albumPickerViewController = null;

            _chooseRestoreTypeView = null;
            _mainView = null;

            _scope = null;

            base.Dispose(disposing);
        }
    }
}
