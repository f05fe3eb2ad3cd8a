/*
 * Holds the four main screens (home, backup, restore and sync) as items of a tab view that draws
 * no tabs or border. Only one screen's view shows at a time, and switching happens solely through
 * SelectScreen. The constructor creates the tab view first. It then builds each screen's
 * controller from the matching child view model and wraps that controller's view in a tab item.
 * The controllers are kept in fields so they live as long as this view. Dispose releases the
 * items, the controllers and the tab view together.
 */
using System;
using AppKit;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore;
using Amazon.CloudDrive.UI.SyncWindow.SyncStatusWindow;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class DriveScreenView:NSView
    {
        private NSTabView _screenView;
        private readonly DriveWindowViewModel _viewModel;
        private NSTabViewItem _homeScreen;
        private HomeTabViewController _homeScreenController;
        private NSTabViewItem _backupScreen;
        private BackupScreenViewController _backupScreenController;
        private NSTabViewItem _downloadScreen;
        private RestoreTabItemViewController _downloadScreenController;
        private NSTabViewItem _syncScreen;
        private SyncStatusViewController _syncScreenController;

        public DriveScreenView(DriveWindowViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "[NullGuard] viewModel is null.");
            }

            TranslatesAutoresizingMaskIntoConstraints = false;
            _viewModel = viewModel;
            // Order matters: CreateScreenViewContent adds items to _screenView, which
            // InitScreenView creates.
            InitScreenView();
            CreateScreenViewContent();
        }

        public Screen SelectedScreen { get; private set; }

        /// <summary>
        /// Maps the screen to its tab item by reference, not by index, so the order in which items
        /// were added does not matter. Worked: Screen.Restore selects _downloadScreen, and a value
        /// outside the four cases falls back to the home item.
        /// </summary>
        public void SelectScreen(Screen screenType)
        {
            NSTabViewItem tabViewItem = _homeScreen ; // Making sure NSTabViewItem is never null

            switch (screenType)
            {
                case Screen.Home:
                    tabViewItem = _homeScreen;
                    break;
                case Screen.Backup:
                    tabViewItem = _backupScreen;
                    break;
                case Screen.Restore:
                    tabViewItem = _downloadScreen;
                    break;
                case Screen.Sync:
                    tabViewItem = _syncScreen;
                    break;
            }
            _screenView.Select(tabViewItem);
            // Stores screenType as passed, so after a fallback it holds the requested value rather
            // than Home.
            SelectedScreen = screenType;
        }

        public void RefreshHomeView()
        {
            // Delegates to the home controller, which exists from construction until Dispose
            // clears it.
            _homeScreenController.RefreshView();
        }

        private void InitScreenView()
        {
            _screenView = new NSTabView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                TabViewType = NSTabViewType.NSNoTabsNoBorder,
                Identifier = "_screenView"
            };

            AddSubview(_screenView);

            // The tab view is pinned to all four edges, so each screen fills this view.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_screenView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1f,0f),
                NSLayoutConstraint.Create(_screenView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f,0f),
                NSLayoutConstraint.Create(_screenView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f,0f),
                NSLayoutConstraint.Create(_screenView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f,0f)
            });
        }

        private void CreateScreenViewContent()
        {
            _homeScreenController = new HomeTabViewController(_viewModel.HomeTabViewModel);
            // Each tab item only wraps the controller's view; the controller itself stays
            // referenced in its field.
            _homeScreen = new NSTabViewItem
            {
                View = _homeScreenController.View
            };

            _backupScreenController = new BackupScreenViewController(_viewModel.BackupScreenViewModel);
            _backupScreen = new NSTabViewItem
            {
                View = _backupScreenController.View
            };

            _downloadScreenController = new RestoreTabItemViewController(_viewModel.RestoreTabViewModel);
            _downloadScreen = new NSTabViewItem
            {
                View = _downloadScreenController.View
            };


            _syncScreenController = new SyncStatusViewController(_viewModel.SyncTabViewModel);
            _syncScreen = new NSTabViewItem
            {
                View = _syncScreenController.View
            };

            // Items are added only here, once. After this, SelectScreen only switches among them.
            _screenView.Add(_homeScreen);
            _screenView.Add(_backupScreen);
            _screenView.Add(_downloadScreen);
            _screenView.Add(_syncScreen);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Disposes each tab item and its controller, then the tab view that held them.
                _homeScreen?.Dispose();
                _homeScreenController?.Dispose();
                _downloadScreen?.Dispose();
                _downloadScreenController?.Dispose();
                _backupScreen?.Dispose();
                _backupScreenController?.Dispose();
                _syncScreen?.Dispose();
                _syncScreenController?.Dispose();
                _screenView?.Dispose();
            }

            // Fields are nulled on both paths, including when disposing is false and nothing above
            // was disposed.
            _homeScreen = null;
            _homeScreenController = null;
            _downloadScreen = null;
            _downloadScreenController = null;
            _backupScreen = null;
            _backupScreenController = null;
            _syncScreen = null;
            _syncScreenController = null;
            _screenView = null;
            base.Dispose(disposing);
        }
    }
}
