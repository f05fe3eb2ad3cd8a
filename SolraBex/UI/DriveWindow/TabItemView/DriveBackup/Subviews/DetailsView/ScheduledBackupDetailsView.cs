/*
 * Builds and updates a macOS pane for scheduled backup items. The pane has a 36-point header with
 * breadcrumb navigation and a drill-down toggle, a scrolling table, an optional error banner and a
 * 50-point footer with a retry button, plus a spinner centered over everything. The constructor
 * only sets identity, so a caller must run LoadSubviews before any Refresh or banner method,
 * because those use controls created there. The view model comes in through LoadSubviews and
 * RefreshTable, and button clicks go out as observables the caller subscribes to. The layout is a
 * vertical chain of constraints, and the banner is inserted into it by swapping the table's stored
 * top constraint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// The pane is laid out entirely with Auto Layout. Each dynamic piece keeps its view in a
    /// field, and its refresh method removes and disposes the old view before building a new one,
    /// so repeated refreshes do not pile up subviews.
    /// </summary>
    public class ScheduledBackupDetailsView : NSView
    {
        /// <summary>
        /// Inset from the header's leading edge to the breadcrumb stack. This value and the next
        /// are also used as the gap between the stack and the drill-down button.
        /// </summary>
        private const float NavigationStackViewLeftSpacing = 15f;
        /// <summary>
        /// Used both as the gap between arranged breadcrumb items and as the minimum gap between
        /// the stack's trailing edge and the drill-down button.
        /// </summary>
        private const float NavigationStackViewRightSpacing = 5f;
        private const float NavButtonsInBetweenSpacing      = 9f;
        /// <summary>
        /// Inset from the header's trailing edge to the drill-down button.
        /// </summary>
        private const float NavButtonsRightSpacing          = 15f;

        private NSView _headerViewContainer;
        private NSStackView _drilldownNavigationStackView;
        private DriveButton _breadcrumbOverflowButton;
        private NSImageView _breadcumbRightCaret;
        private DriveButton _parentNavigationButton;
        private NSImageView _parentNavRightCaret;
        private NSTextField _folderNameLabel;
        private DriveButton _drilldownButton;

        private ErrorBannerView _errorBannerView;
        private NSLayoutConstraint[] _errorBannerViewConstraints;

        /// <summary>
        /// Kept so AddTableView can remove exactly the constraints it added earlier before it
        /// rebuilds the table.
        /// </summary>
        private NSLayoutConstraint[] _tableViewConstraints;
        private NSScrollView _tableScrollView;
        /// <summary>
        /// Stored on its own because it is one of the items in _tableViewConstraints. The error
        /// banner methods remove it and add it back to insert the banner between the header and the
        /// table.
        /// </summary>
        private NSLayoutConstraint _tableScrollViewTopConstraint;
        private BackupsDetailTableView<AutoSaveNode> _tableView;

        private NSView _footerViewContainer;
        private NSBox _footerViewTopBorder;
        private DriveButton _retryFailedButton;
        private NSProgressIndicator _loadingIndicator;

        public ScheduledBackupDetailsView()
        {
            Initialize();
        }

        /// <summary>
        /// Turning off autoresizing-mask translation means whoever hosts this view must position
        /// and size it with constraints.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "ScheduledBackupDetailsView";
        }

        /// <summary>
        /// Pins a 36-point header across the top. The drill-down button is centered vertically 15
        /// points from the right edge, and the breadcrumb stack starts 15 points from the left. The
        /// stack's trailing edge uses LessThanOrEqual, so the stack can be narrower than the free
        /// space but never runs under the button. Its items then truncate according to their
        /// compression resistance.
        /// </summary>
        private void AddHeaderView()
        {
            _headerViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_headerViewContainer",
            };
            _headerViewContainer.SetBackgroundColor(UIExtensions.BackupHoverRowColor);

            _drilldownNavigationStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Identifier = "_drilldownNavigationStackView",
                Spacing = NavigationStackViewRightSpacing
            };

            _drilldownButton = DriveButton.ImageButton(Images.Assets[ImageType.DrillDownInactive], new CGSize(23, 23));
            _drilldownButton.Identifier = "_drilldownButton";
            // Maximum horizontal compression resistance keeps the button at full width, so the
            // breadcrumb text gives way when the header gets narrow.
            _drilldownButton.SetContentCompressionResistancePriority(1000f, NSLayoutConstraintOrientation.Horizontal);

            _headerViewContainer.AddSubview(_drilldownNavigationStackView);
            _headerViewContainer.AddSubview(_drilldownButton);

            AddSubview(_headerViewContainer);

            AddConstraints(new[] {
                NSLayoutConstraint.Create(_headerViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_headerViewContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_headerViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_headerViewContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 36),

                NSLayoutConstraint.Create(_drilldownButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.Trailing, 1, -NavButtonsRightSpacing),
                NSLayoutConstraint.Create(_drilldownButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_drilldownNavigationStackView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.Leading, 1, NavigationStackViewLeftSpacing),
                NSLayoutConstraint.Create(_drilldownNavigationStackView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_drilldownNavigationStackView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _drilldownButton, NSLayoutAttribute.Leading, 1, -NavigationStackViewRightSpacing),
            });
        }

        /// <summary>
        /// Pins a 50-point footer to the bottom and places a 1-point divider box directly above it,
        /// with the same width and the divider's bottom on the footer's top. The divider's top edge
        /// is the lower anchor for the table, so this method must run before AddTableView.
        /// </summary>
        private void AddFooterView()
        {
            _footerViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_footerViewContainer",
                WantsLayer = true
            };
            _footerViewContainer.SetBackgroundColor(UIExtensions.FooterBackgroundColor.CGColor);

            _footerViewTopBorder = new NSBox()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_footerViewTopBorder",
                FillColor = UIExtensions.DividerColor,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom
            };

            _retryFailedButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_login_ui_retry_button);
            _retryFailedButton.FontSize = 11;
            _footerViewContainer.AddSubview(_retryFailedButton);

            AddSubview(_footerViewTopBorder);
            AddSubview(_footerViewContainer);

            AddConstraints(new[] {
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),

                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Width, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Width, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Top, 1, 0),

                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Trailing, 1, -25),
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.CenterY, 1, 0),
            });
        }

        /// <summary>
        /// Replaces any existing table and scroll view with new ones bound to the given view model.
        /// The old constraints are removed before the old views are torn down, and the new scroll
        /// view is then placed between the header's bottom and the footer divider's top. It relies
        /// on _headerViewContainer and _footerViewTopBorder already existing.
        /// </summary>
        private void AddTableView(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            if (_tableViewConstraints != null)
            {
                RemoveConstraints(_tableViewConstraints);
                _tableViewConstraints = null;
            }

            _tableScrollView?.RemoveFromSuperview();
            _tableScrollView?.Dispose();
            _tableScrollView = null;

            _tableView?.RemoveFromSuperview();
            _tableView?.RemoveAllSubviews();
            _tableView?.Dispose();
            _tableView = null;

            _tableView = new BackupsDetailTableView<AutoSaveNode>(scheduledBackupItemsViewModel);
            // The initial Frame passed here is replaced once the constraints below are applied.
            _tableScrollView = new NSScrollView(Frame)
            {
                DocumentView                    = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller           = true,
                HasVerticalScroller             = true,
                ScrollerStyle                   = NSScrollerStyle.Overlay,
                AutohidesScrollers              = true,
                HorizontalScrollElasticity      = NSScrollElasticity.None,
                BorderType                      = NSBorderType.NoBorder,
                Identifier                      = "_tableScrollView"
            };
            // Clears the drag types registered on the scroll view, so it does not accept dragged
            // content.
            _tableScrollView.UnregisterDraggedTypes();

            AddSubview(_tableScrollView);

            _tableViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),

                _tableScrollViewTopConstraint = NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerViewTopBorder, NSLayoutAttribute.Top, 1, 0),
            };

            AddConstraints(_tableViewConstraints);
        }

        /// <summary>
        /// Shows the ancestors above the parent as one overflow button whose menu lists them,
        /// followed by a caret. Any previous button, its menu and its caret are torn down first. A
        /// null or empty sequence leaves no overflow item at all, for example when the selected
        /// folder's parent has no parents.
        /// </summary>
        private void RefreshOverflowNavigation(IEnumerable<AutoSaveFolderNode> grandParents, ICommand navigationCommand)
        {
            _breadcrumbOverflowButton?.RemoveFromSuperview();
            _breadcrumbOverflowButton?.Menu?.RemoveAllItems();
            _breadcrumbOverflowButton?.Menu?.Dispose();
            _breadcrumbOverflowButton?.Dispose();
            _breadcrumbOverflowButton = null;

            _breadcumbRightCaret?.RemoveFromSuperview();
            _breadcumbRightCaret?.Dispose();
            _breadcumbRightCaret = null;

            if (grandParents == null || !grandParents.Any())
            {
                return;
            }

            _breadcrumbOverflowButton = DriveButton.ImageButton(Images.Assets[ImageType.OverflowGray18], new CGSize(18, 18));
            _breadcrumbOverflowButton.Identifier = "_breadcrumbOverflowButton";
            _breadcrumbOverflowButton.SetContentCompressionResistancePriority(1000f, NSLayoutConstraintOrientation.Horizontal);
            _drilldownNavigationStackView.AddArrangedSubview(_breadcrumbOverflowButton);

            var menu = new NSMenu();
            // Menu items follow the order in which grandParents enumerates them. Choosing one runs
            // navigationCommand with that node, and nothing happens if the command is null.
            foreach (var node in grandParents)
            {
                menu.AddItem(new NSMenuItem(node.FriendlyName, (sender, e) => navigationCommand?.Execute(node)));
            }
            _breadcrumbOverflowButton.Menu = menu;
            _breadcrumbOverflowButton.Activated += (sender, eventArgs) =>
            {
                // On click, the menu opens with its first item placed at a point 10 points left of
                // the button and the button's height plus 10 down, in the button's own
                // coordinates. A menu with at least one item is guaranteed here because the empty
                // case returned earlier.
                _breadcrumbOverflowButton.Menu.PopUpMenu(_breadcrumbOverflowButton.Menu.ItemAt(0), new CGPoint(-10, _breadcrumbOverflowButton.Frame.Height + 10), _breadcrumbOverflowButton);
            };

            _breadcumbRightCaret = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.RightCaret],
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = "_breadcumbRightCaret"
            };
            _breadcumbRightCaret.SetContentCompressionResistancePriority(1000f, NSLayoutConstraintOrientation.Horizontal);
            _drilldownNavigationStackView.AddArrangedSubview(_breadcumbRightCaret);
        }

        /// <summary>
        /// Adds the immediate parent as a clickable text crumb followed by a caret. Clicking runs
        /// navigationCommand with that parent. A null parent removes both views and adds nothing.
        /// </summary>
        private void RefreshParentNavigation(AutoSaveFolderNode parentNode, ICommand navigationCommand)
        {
            _parentNavigationButton?.RemoveFromSuperview();
            _parentNavigationButton?.Dispose();
            _parentNavigationButton = null;

            _parentNavRightCaret?.RemoveFromSuperview();
            _parentNavRightCaret?.Dispose();
            _parentNavRightCaret = null;

            if (parentNode == null)
            {
                return;
            }

            _parentNavigationButton = DriveButton.TextButton(parentNode.FriendlyName);
            _parentNavigationButton.Identifier = "_parentNavigationButton";
            _parentNavigationButton.FontSize = 13;
            _parentNavigationButton.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // A priority of 900, lower than the 1000 used for the carets and icon buttons, lets
            // this label shrink first. It then truncates in the middle and keeps both ends of a
            // long folder name visible.
            _parentNavigationButton.SetContentCompressionResistancePriority(900f, NSLayoutConstraintOrientation.Horizontal);
            _parentNavigationButton.TranslatesAutoresizingMaskIntoConstraints = false;
            _parentNavigationButton.Activated += (sender, eventArgs) => navigationCommand?.Execute(parentNode);
            _drilldownNavigationStackView.AddArrangedSubview(_parentNavigationButton);

            _parentNavRightCaret = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.RightCaret],
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = "_parentNavRightCaret"
            };
            _parentNavRightCaret.SetContentCompressionResistancePriority(1000f, NSLayoutConstraintOrientation.Horizontal);
            _drilldownNavigationStackView.AddArrangedSubview(_parentNavRightCaret);
        }

        /// <summary>
        /// Shows the selected folder's name in bold as the last, non-clickable breadcrumb. A null
        /// node clears it.
        /// </summary>
        private void RefreshSelectedNode(AutoSaveFolderNode selectedNode)
        {
            _folderNameLabel?.RemoveFromSuperview();
            _folderNameLabel?.Dispose();
            _folderNameLabel = null;

            if (selectedNode == null)
            {
                return;
            }

            _folderNameLabel = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(13),
                TextColor = UIExtensions.PrimaryTextColor,
                StringValue = selectedNode.FriendlyName,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_folderNameLabel"
            }.WithLabelDefaults();
            // Same priority of 900 as the parent crumb, so the two text crumbs compete equally for
            // space while the carets keep their size.
            _folderNameLabel.SetContentCompressionResistancePriority(900f, NSLayoutConstraintOrientation.Horizontal);
            _drilldownNavigationStackView.AddArrangedSubview(_folderNameLabel);
        }

        /// <summary>
        /// Each of these is null until LoadSubviews has created the matching control, and
        /// OnViewErrorsClicked is also null whenever no banner exists. A subscription is tied to
        /// the control that existed when the property was read.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> OnRetryFailedClicked => _retryFailedButton?.AsObservable();

        [CanBeNull]
        public IObservable<Unit> OnDrillDownButtonClicked => _drilldownButton?.AsObservable();

        [CanBeNull]
        public IObservable<Unit> OnViewErrorsClicked => _errorBannerView?.ViewErrorsButton.AsObservable();

        /// <summary>
        /// Because IsDisplayedWhenStopped is false, stopping the spinner also hides it. Throws if
        /// LoadSubviews has not run yet, since the indicator is created there.
        /// </summary>
        public void RefreshLoading(bool isLoading)
        {
            if (isLoading)
            {
                _loadingIndicator.StartAnimation(this);
            }
            else
            {
                _loadingIndicator.StopAnimation(this);
            }
            NeedsDisplay = true;
        }

        /// <summary>
        /// Builds the whole pane in a fixed order: header, then footer, then table, because the
        /// table's constraints refer to both. The spinner is added last, so it is drawn above the
        /// table, and it starts spinning right away. The pane therefore looks busy until a
        /// RefreshTable or RefreshLoading call with loading false stops it.
        /// </summary>
        public void LoadSubviews(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            if (scheduledBackupItemsViewModel == null) throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel), "[NullGuard] scheduledBackupItemsViewModel is null.");
            AddHeaderView();
            AddFooterView();
            AddTableView(scheduledBackupItemsViewModel);

            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = "_loadingIndicator"
            };
            AddSubview(_loadingIndicator);
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
            });
            _loadingIndicator.StartAnimation(this);
        }

        /// <summary>
        /// Shows or updates a 36-point banner between the header and the table. The table's top
        /// constraint is removed, and the banner's bottom is pinned to the table's top, so the
        /// table moves down by the banner's height. Repeated calls reuse the existing banner, only
        /// change its text, and swap out the old banner constraints, so they do not pile up.
        /// </summary>
        public void AddErrorBanner(string errorMessage)
        {
            if (errorMessage == null) throw new ArgumentNullException(nameof(errorMessage), "[NullGuard] errorMessage is null.");

            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }

            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
            }

            if (_errorBannerView == null)
            {
                _errorBannerView = new ErrorBannerView();
                AddSubview(_errorBannerView);
            }
            _errorBannerView.ErrorMessage = errorMessage;

            _errorBannerViewConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerViewContainer, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 36),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.Top, 1, 0),
            };
            AddConstraints(_errorBannerViewConstraints);
        }

        /// <summary>
        /// Removes the banner if one was added, then restores the table's original top-to-header
        /// constraint. That constraint is removed first, so adding it back never creates a
        /// duplicate. With no banner shown, the call only removes and re-adds that same constraint.
        /// </summary>
        public void RemoveErrorBanner()
        {
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }

            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
                _errorBannerView?.RemoveFromSuperview();
                _errorBannerView?.Dispose();
                _errorBannerView = null;
            }

            AddConstraint(_tableScrollViewTopConstraint);
        }

        /// <summary>
        /// Enables or disables the footer retry button. This requires LoadSubviews to have run.
        /// </summary>
        public void RefreshButtons(bool retryFailedEnabled)
        {
            _retryFailedButton.Enabled = retryFailedEnabled;
            NeedsDisplay = true;
        }

        /// <summary>
        /// Only DrillDown shows the active icon. Every other mode value shows the inactive icon.
        /// </summary>
        public void RefreshDrillDownMode(BackupItemsDisplayMode newMode)
        {
            if (newMode == BackupItemsDisplayMode.DrillDown)
            {
                _drilldownButton.Image = Images.Assets[ImageType.DrillDownActive];
            }
            else
            {
                _drilldownButton.Image = Images.Assets[ImageType.DrillDownInactive];
            }
            NeedsDisplay = true;
        }

        /// <summary>
        /// Rebuilds the breadcrumb from scratch in left-to-right order: overflow menu, parent
        /// crumb, selected label. For example, selecting C, whose parent B has Parents [Root, A],
        /// gives an overflow menu with Root and A, then a caret, then B, then a caret, then C in
        /// bold. A null selection leaves the breadcrumb empty.
        /// </summary>
        public void RefreshNavigation([CanBeNull] AutoSaveFolderNode selectedNode, ICommand navigationCommand)
        {
            if (navigationCommand == null) throw new ArgumentNullException(nameof(navigationCommand), "[NullGuard] navigationCommand is null.");
            // Clears the stack first. The helper methods then also remove and dispose the specific
            // views they track.
            _drilldownNavigationStackView.RemoveAllSubviews();
            RefreshOverflowNavigation(selectedNode?.Parent?.Parents, navigationCommand);
            RefreshParentNavigation(selectedNode?.Parent, navigationCommand);
            RefreshSelectedNode(selectedNode);
        }

        /// <summary>
        /// Syncs the spinner with the model's loading flag and reloads rows only when loading has
        /// finished and DisplayNodes is present. While loading, or when DisplayNodes is null, the
        /// table keeps its previous rows. The finally block still marks the view for redraw after
        /// an early return or an exception from LoadTable.
        /// </summary>
        public void RefreshTable(ScheduledBackupItemsViewModel scheduledBackupItemsViewModel)
        {
            if (scheduledBackupItemsViewModel == null) throw new ArgumentNullException(nameof(scheduledBackupItemsViewModel), "[NullGuard] scheduledBackupItemsViewModel is null.");
            try
            {
                RefreshLoading(scheduledBackupItemsViewModel.IsLoading);

                if (scheduledBackupItemsViewModel.IsLoading || scheduledBackupItemsViewModel.DisplayNodes == null)
                {
                    return;
                }
                _tableView.LoadTable(scheduledBackupItemsViewModel.DisplayNodes);
            }
            finally
            {
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Native subviews are disposed only when disposing is true. The fields are set to null in
        /// both cases so nothing keeps pointing at released native objects, and the base class is
        /// called last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingIndicator?.Dispose();

                _headerViewContainer?.Dispose();
                _drilldownNavigationStackView?.Dispose();
                _breadcrumbOverflowButton?.Dispose();
                _breadcumbRightCaret?.Dispose();
                _parentNavigationButton?.Dispose();
                _parentNavRightCaret?.Dispose();
                _folderNameLabel?.Dispose();
                _drilldownButton?.Dispose();

                _tableScrollView?.Dispose();
                _tableView?.Dispose();

                _footerViewContainer?.Dispose();
                _footerViewTopBorder?.Dispose();
                _retryFailedButton?.Dispose();
            }

            _loadingIndicator = null;

            _headerViewContainer = null;
            _drilldownNavigationStackView = null;
            _breadcrumbOverflowButton = null;
            _breadcumbRightCaret = null;
            _parentNavigationButton = null;
            _parentNavRightCaret = null;
            _folderNameLabel = null;
            _drilldownButton = null;

            _tableScrollView = null;
            _tableView = null;

            _footerViewContainer = null;
            _footerViewTopBorder = null;
            _retryFailedButton = null;

            base.Dispose(disposing);
        }
    }
}
