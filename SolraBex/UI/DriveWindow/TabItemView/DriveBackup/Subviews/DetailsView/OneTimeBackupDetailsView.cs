/*
 * A macOS details panel for one-time backups: a table of transfer items above a fixed footer with
 * retry, cancel and clear-history buttons, a spinner centred over everything, and an optional
 * error banner at the top. The footer and spinner are built once in the constructor, while Load
 * throws away and rebuilds the scroll view and table on every call. The banner is placed by
 * swapping the table's top anchor between the view's top and the banner's bottom, so
 * AddErrorBanner, RemoveErrorBanner and AddOrRefreshTableView all rewire the same shared
 * constraint fields. Button clicks reach callers through the observable properties; button enabled
 * state and the spinner are set by the Refresh methods.
 */
using System;
using System.Reactive;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// Built entirely in code with Auto Layout; it has no nib and sets no frames.
    /// </summary>
    public sealed class OneTimeBackupDetailsView : NSView
    {
        #region Constraints
        /// <summary>
        /// Five banner constraints; index 4 ties the banner's bottom to the table's top and is
        /// swapped whenever the table is rebuilt.
        /// </summary>
        NSLayoutConstraint[] _errorBannerViewConstraints;
        /// <summary>
        /// Constraints of the current scroll view, kept so a rebuild can remove them before new
        /// ones are added.
        /// </summary>
        NSLayoutConstraint[] _tableViewConstraints;
        /// <summary>
        /// Pins the scroll view's top to this view's top; it is taken out while a banner is shown
        /// and put back when the banner is removed.
        /// </summary>
        NSLayoutConstraint _tableScrollViewTopConstraint;
        #endregion

        #region Subviews
        /// <summary>
        /// Non-null only between AddErrorBanner and RemoveErrorBanner.
        /// </summary>
        ErrorBannerView _errorBannerView;
        NSScrollView _tableScrollView;
        BackupsDetailTableView<TransferItem> _tableView;
        NSView _footerViewContainer;
        NSBox _footerViewTopBorder;
        DriveButton _retryFailedButton;
        DriveButton _cancelButton;
        DriveButton _clearHistoryButton;
        /// <summary>
        /// Spins from construction until RefreshLoading(false) is called.
        /// </summary>
        NSProgressIndicator _loadingIndicator;
        #endregion

        public OneTimeBackupDetailsView()
        {
            Initialize();
        }

        void Initialize()
        {
            // Lets a parent position this view with constraints instead of an autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "OneTimeBackupDetailsView";
            AddSubviews();
        }

        /// <summary>
        /// Builds only the parts that live for the whole life of the view; the table is added later
        /// by Load.
        /// </summary>
        void AddSubviews()
        {
            // footer
            _footerViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_footerViewContainer",
                WantsLayer = true
            };
            _footerViewContainer.SetBackgroundColor(UIExtensions.FooterBackgroundColor);
            _footerViewTopBorder = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_footerViewTopBorder",
                FillColor = UIExtensions.DividerColor,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom
            };
            // The 11-point font is set on each of the three footer buttons.
            _retryFailedButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_login_ui_retry_button);
            _retryFailedButton.FontSize = 11;
            _cancelButton = DriveButton.SecondaryButton(Strings.clouddrive_desktop_cancel);
            _cancelButton.FontSize = 11;
            _clearHistoryButton = DriveButton.TertiaryButton(Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle);
            _clearHistoryButton.FontSize = 11;

            // The buttons sit inside the footer container, so their constraints below are relative
            // to it.
            _footerViewContainer.AddSubview(_retryFailedButton);
            _footerViewContainer.AddSubview(_cancelButton);
            _footerViewContainer.AddSubview(_clearHistoryButton);
            // add footer
            AddSubview(_footerViewTopBorder);
            // The border is a 1-point box sitting just above the 50-point footer, and the table's
            // bottom is anchored to it.
            AddSubview(_footerViewContainer);

            // indicator
            _loadingIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = "_loadingIndicator"
            };
            // Animation starts immediately, so the spinner shows until a caller reports loading is
            // done; with IsDisplayedWhenStopped false it disappears once stopped.
            _loadingIndicator.StartAnimation(this);
            AddSubview(_loadingIndicator);

            // constraints
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_footerViewContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1),
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.Trailing, 1, -25),
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _footerViewContainer, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _retryFailedButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _retryFailedButton, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _cancelButton, NSLayoutAttribute.Leading, 1, -10),
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _cancelButton, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0)
            });
        }

        /// <summary>
        /// Replaces any previous table with a fresh one bound to the given view model, then anchors
        /// it between the top (or the banner) and the footer border.
        /// </summary>
        void AddOrRefreshTableView([NotNull]OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel)
        {
            // Old constraints must go first, since they refer to the scroll view about to be
            // discarded.
            if (_tableViewConstraints != null)
            {
                RemoveConstraints(_tableViewConstraints);
            }
            _tableViewConstraints = null;

            // remove old scrollview and tableview
            _tableScrollView?.RemoveFromSuperview();
            // Both views are disposed, and the fields nulled, before new ones are made, so each
            // call leaves exactly one table in the hierarchy.
            _tableScrollView?.Dispose();
            _tableScrollView = null;
            _tableView?.RemoveFromSuperview();
            _tableView?.Dispose();
            _tableView = null;

            // init new scrollview and tableview
            _tableView = new BackupsDetailTableView<TransferItem>(oneTimeBackupItemsViewModel);
            _tableScrollView = new NSScrollView
            {
                DocumentView = _tableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = "_tableScrollView"
            };
            // Stops the scroll view from acting as a drop target.
            _tableScrollView.UnregisterDraggedTypes();

            // add table
            AddSubview(_tableScrollView);

            // set constraints
            AddConstraints(_tableViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                _tableScrollViewTopConstraint = NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerViewTopBorder, NSLayoutAttribute.Top, 1, 0),
            });

            // While a banner is shown, the new table hangs below it instead of the view's top.
            if (_errorBannerView != null && _errorBannerViewConstraints != null)
            {
                // Without this, the top-to-top constraint and the banner constraint would both fix
                // the table's top.
                RemoveConstraint(_tableScrollViewTopConstraint);
                // Writing the new constraint into slot 4 means a later AddErrorBanner or
                // RemoveErrorBanner removes the constraint tied to the current scroll view, not
                // the discarded one.
                AddConstraint(_errorBannerViewConstraints[4] = NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.Top, 1, 0));
            }
        }

        /// <summary>
        /// Shows or updates the banner; calling it again only changes the message and reapplies the
        /// constraints, it does not add a second banner.
        /// </summary>
        public void AddErrorBanner([NotNull] string errorMessage)
        {
            if (errorMessage == null) throw new ArgumentNullException(nameof(errorMessage));

            // The table's top will hang from the banner instead, so the top-to-top pin is dropped.
            if (_tableScrollViewTopConstraint != null)
            {
                RemoveConstraint(_tableScrollViewTopConstraint);
            }
            if (_errorBannerViewConstraints != null)
            {
                RemoveConstraints(_errorBannerViewConstraints);
            }

            // The banner view is created once and reused while it is shown.
            if (_errorBannerView == null)
            {
                _errorBannerView = new ErrorBannerView();
                AddSubview(_errorBannerView);
            }
            _errorBannerView.ErrorMessage = errorMessage;

            // The banner is 36 points tall at the top, and its bottom is tied to the scroll view
            // that exists at this moment.
            AddConstraints(_errorBannerViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 36),
                NSLayoutConstraint.Create(_errorBannerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.Top, 1, 0)
            });
        }

        /// <summary>
        /// Undoes AddErrorBanner: drops the banner constraints, re-pins the table to the top and
        /// disposes the banner.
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
            }

            // The top-to-top constraint is added back here even if it was never removed, so the
            // table always returns to the view's top.
            AddConstraint(_tableScrollViewTopConstraint);

            // After this the OnViewErrorsClicked property yields null until a new banner is added.
            _errorBannerView?.RemoveFromSuperview();
            _errorBannerView?.Dispose();
            _errorBannerView = null;
        }

        /// <summary>
        /// Each property reads its control when accessed, so it is null when that control does not
        /// exist, for example before a banner is shown or after Dispose.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> OnViewErrorsClicked => _errorBannerView?.ViewErrorsButton.AsObservable();
        [CanBeNull]
        public IObservable<Unit> OnRetryFailedClick => _retryFailedButton?.AsObservable();
        [CanBeNull]
        public IObservable<Unit> OnCancelClick => _cancelButton?.AsObservable();
        [CanBeNull]
        public IObservable<Unit> OnClearHistoryClick => _clearHistoryButton?.AsObservable();

        /// <summary>
        /// Each call rebuilds the table from scratch and then fills it; an open banner stays in
        /// place above the new table.
        /// </summary>
        public void Load([NotNull] OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel)
        {
            if (oneTimeBackupItemsViewModel == null) throw new ArgumentNullException(nameof(oneTimeBackupItemsViewModel));

            AddOrRefreshTableView(oneTimeBackupItemsViewModel);
            // The rows come from the view model's TransferItems.
            _tableView?.LoadTable(oneTimeBackupItemsViewModel.TransferItems);

            // Marks the view for redraw, as every public update method here does.
            NeedsDisplay = true;
        }

        /// <summary>
        /// Only the enabled state changes; it relies on the buttons built in the constructor, so it
        /// must not be called after Dispose.
        /// </summary>
        public void RefreshButtons(bool retryFailedEnabled, bool cancelEnabled, bool clearHistoryEnabled)
        {
            _cancelButton.Enabled = cancelEnabled;
            _retryFailedButton.Enabled = retryFailedEnabled;
            _clearHistoryButton.Enabled = clearHistoryEnabled;
            NeedsDisplay = true;
        }

        /// <summary>
        /// True starts the spinner and makes it visible; false stops it, which also hides it.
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
        /// Native subviews are disposed only on an explicit dispose; the fields are cleared in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadingIndicator?.Dispose();
                _tableScrollView?.Dispose();
                _tableView?.Dispose();
                _footerViewContainer?.Dispose();
                _footerViewTopBorder?.Dispose();
                _retryFailedButton?.Dispose();
                _cancelButton?.Dispose();
                _clearHistoryButton?.Dispose();
            }

            // Clearing the fields makes the null-conditional members, such as the click
            // observables, return null afterwards.
            _loadingIndicator = null;
            _tableScrollView = null;
            _tableView = null;
            _footerViewContainer = null;
            _footerViewTopBorder = null;
            _retryFailedButton = null;
            _cancelButton = null;
            _clearHistoryButton = null;
            base.Dispose(disposing);
        }
    }
}
