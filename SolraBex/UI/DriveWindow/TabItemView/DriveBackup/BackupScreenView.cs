/*
 * Builds the backup tab's content: a 65-point header pinned to the top and a split view filling
 * the rest. The quick-view panel is added to the split view once, and a second panel is swapped
 * among a blank view, an empty-state view and a backup details view. Initialize must run before
 * any Show method, because those methods add to _backupSplitView, which Initialize creates. Each
 * Show method first calls RemoveAllSubviews, so only one swappable panel exists at a time, and the
 * header and quick view stay in place.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup
{
    public class BackupScreenView : NSView
    {
        private PhotosSplitView _backupSplitView;
        private BackupHeaderViewController _headerViewController;
        private BackupsQuickViewController _backupsQuickViewController;
        /// <summary>
        /// Typed as the base NSViewController because it holds either a scheduled or a one-time
        /// backup details controller, depending on the selected item.
        /// </summary>
        private NSViewController _backupsDetailViewController;
        private EmptyStateViewController _emptyStateViewController;

        /// <summary>
        /// Plain placeholder panel, shown right after setup and whenever BackupScreenViewController
        /// finds neither the no-backups state nor a selected item.
        /// </summary>
        private NSView _blankView;
        private NSView _headerView;

        public BackupScreenView()
        {
            // Turned off so the constraints that BackupScreenViewController adds decide where this
            // view sits.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "BackupScreenView";
        }

        public void Initialize(BackupScreenViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

            // The header must be added first, because the split view's top constraint is anchored
            // to _headerView's bottom; reversing these calls would build that constraint against a
            // null view.
            AddHeaderView(viewModel);

            InitSplitView(viewModel);
        }

        private void AddHeaderView(BackupScreenViewModel viewModel)
        {
            _headerViewController = new BackupHeaderViewController(viewModel);
            _headerView = _headerViewController.View;
            AddSubview(_headerView);
            // Fixes the header at 65 points tall and stretches it across the full width at the top
            // edge.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 65f),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, 0f),
            });
        }

        private void InitSplitView(BackupScreenViewModel viewModel)
        {
            _backupSplitView = new PhotosSplitView();
            AddSubview(_backupSplitView);
            // The split view takes all space below the header, down to this view's bottom edge.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_backupSplitView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1f, 0f),
                NSLayoutConstraint.Create(_backupSplitView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 0f),
                NSLayoutConstraint.Create(_backupSplitView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, 0f),
                NSLayoutConstraint.Create(_backupSplitView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f, 0f)
            });

            // The quick view is added once here and is not touched by RemoveAllSubviews, so it
            // survives every panel swap.
            _backupsQuickViewController = new BackupsQuickViewController(viewModel);
            _backupSplitView.AddSubview(_backupsQuickViewController.View);
            // Starts with the blank placeholder so the split view has its second panel before the
            // first state update arrives.
            ShowBlankView();
        }

        /// <summary>
        /// Tears down whichever swappable panel is present; the null-conditional calls make this a
        /// no-op for panels not shown. Clearing each field lets the next Show method start clean
        /// and keeps Dispose from reaching a controller that was already disposed here.
        /// </summary>
        private void RemoveAllSubviews()
        {
            _emptyStateViewController?.View?.RemoveFromSuperview();
            _emptyStateViewController?.View?.RemoveAllSubviews();
            _emptyStateViewController?.Dispose();
            _emptyStateViewController = null;

            _backupsDetailViewController?.View?.RemoveFromSuperview();
            _backupsDetailViewController?.View?.RemoveAllSubviews();
            _backupsDetailViewController?.Dispose();
            _backupsDetailViewController = null;

            _blankView?.RemoveFromSuperview();
            _blankView?.Dispose();
            _blankView = null;
        }

        public void ShowEmptyStateView(EmptyBackupStateViewModel emptyBackupStateViewModel)
        {
            if (emptyBackupStateViewModel == null)
                throw new ArgumentNullException(nameof(emptyBackupStateViewModel), "[NullGuard] emptyBackupStateViewModel is null.");

            // Removes the previous panel so the empty state is the only swappable one shown.
            RemoveAllSubviews();

            _emptyStateViewController = new EmptyStateViewController(emptyBackupStateViewModel);
            _backupSplitView.AddSubview(_emptyStateViewController.View);
            NeedsDisplay = true;
        }

        public void ShowDetailsView(BackupItemsViewModel backupItemsViewModel)
        {
            if (backupItemsViewModel == null)
                throw new ArgumentNullException(nameof(backupItemsViewModel), "[NullGuard] backupItemsViewModel is null.");

            RemoveAllSubviews();

            // SelectedItem is read without a null check, so callers must pass a model with a
            // selection; BackupScreenViewController checks SelectedItem before calling.
            if (backupItemsViewModel.SelectedItem.IsScheduledBackup)
            {
                _backupsDetailViewController = new ScheduledBackupDetailsViewController(backupItemsViewModel);
            }
            else
            {
                _backupsDetailViewController = new OneTimeBackupDetailsViewController(backupItemsViewModel);
            }

            _backupSplitView.AddSubview(_backupsDetailViewController.View);
            // Flags the view for redraw after the panel swap.
            NeedsDisplay = true;
        }

        public void ShowBlankView()
        {
            RemoveAllSubviews();

            _blankView = new NSView {TranslatesAutoresizingMaskIntoConstraints = false};
            // Gives the placeholder a solid white fill so the area is not left transparent.
            _blankView.SetBackgroundColor(UIExtensions.WhiteButtonColor);

            _backupSplitView.AddSubview(_blankView);

            NeedsDisplay = true;
        }

        #region IDisposable

        /// <summary>
        /// Disposes the owned controllers and the split view only on an explicit dispose, then
        /// clears the fields in both cases so later calls see null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _headerViewController?.Dispose();
                _backupsQuickViewController?.Dispose();
                _backupsDetailViewController?.Dispose();
                _emptyStateViewController?.Dispose();
                _backupSplitView?.Dispose();
            }

            _headerViewController = null;
            _backupsQuickViewController = null;
            _backupsDetailViewController = null;
            _emptyStateViewController = null;
            _backupSplitView = null;
            base.Dispose(disposing);
        }

        #endregion IDisposable
    }
}
