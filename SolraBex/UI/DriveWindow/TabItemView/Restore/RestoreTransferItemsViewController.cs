/*
 * Builds the restore tab's transfer view entirely in code: a status row with an icon, a message
 * and a progress bar, a table of transfer items in a scroll view, and a footer with paging
 * controls and action buttons. The constructor creates the views, adds Auto Layout constraints and
 * then subscribes to the restore tab view model and to its status and transfer-items child view
 * models. From then on, property notifications marshalled to the main thread drive most of the UI
 * state, while the cancel button's enabled state is polled once a second. Clicks go back out as
 * published intents, a cancel command, paging calls on the items view model, or the public
 * DownloadMoreClicked stream. All Rx subscriptions live in one CompositeDisposable, which Dispose
 * releases before disposing the views.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Controls;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    /// <summary>
    /// Owns every subview it creates and disposes them in Dispose. The view model passed in is only
    /// observed and called, and is never disposed here.
    /// </summary>
    public class RestoreTransferItemsViewController : NSViewController
    {
        /// <summary>
        /// Required: the constructor throws ArgumentNullException on null. All bindings reach its
        /// StatusMessageViewModel and TransferItemsViewModel children through this field.
        /// </summary>
        private readonly RestoreTab.RestoreTabViewModel _restoreTabViewModel;

        /// <summary>
        /// Collects every Rx subscription made in WireEvents via WithScope. Disposing it in Dispose
        /// stops those callbacks before the views they touch are disposed.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable _scope;

        private System.Windows.Input.ICommand _cancelPendingDownloadCommand;

        /// <summary>
        /// Static, so they are loaded once and shared by all instances, and Dispose leaves them
        /// alone. UpdateStatusMessageIcon chooses among these four.
        /// </summary>
        private readonly static NSImage _downloadingIcon = NSImage.ImageNamed("download-icon-blue32");
        private readonly static NSImage _successIcon = NSImage.ImageNamed("complete-icon-green32");
        private readonly static NSImage _completeWithErrorsIcon = NSImage.ImageNamed("error-icon32");
        private readonly static NSImage _canceledIcon = NSImage.ImageNamed("cancelled-icon-dark32");

        private NSImageView _statusIconView;
        private NSTextField _statusDetailLabel;

        private NSProgressIndicator _transferItemsLoadingIndicator;
        private TransferItemsProgressBarView _transferItemsProgressIndicator;
        /// <summary>
        /// Spinner that GetConstraints gives exactly the frame of _statusIconView. It is added to
        /// View after the icon so it draws above it, and it is invisible whenever it is stopped.
        /// </summary>
        private NSProgressIndicator _itemsAddedIndicator;

        private NSScrollView _tableScrollView;
        private RestoreTransferItemsTableView _transferItemsTableView;

        private NSView _footerView;
        private NSBox _footerViewTopBorder;

        private NSButton _clearHistoryButton;
        private NSButton _cancelDownloadButton;
        private NSButton _retryFailedButton;
        private NSButton _downloadMoreButton;

        private NSButton _goFirstPageButton;
        private NSButton _goPreviousPageButton;
        private NSButton _goNextPageButton;
        private NSButton _goLastPageButton;

        private NSTextField _currentPageIndicatorLabel;

        /// <summary>
        /// Everything is built and wired synchronously here, so the view hierarchy and the
        /// subscriptions exist as soon as construction returns, before the view is shown anywhere.
        /// </summary>
        public RestoreTransferItemsViewController(RestoreTab.RestoreTabViewModel restoreTabViewModel)
        {
            if (restoreTabViewModel == null) throw new ArgumentNullException(nameof(restoreTabViewModel), "[NullGuard] restoreTabViewModel is null.");

            _restoreTabViewModel = restoreTabViewModel;

            Initialize();
        }

        /// <summary>
        /// Each read wraps the button anew through AsObservable. The value is null after Dispose
        /// clears the field. The controller never subscribes to this stream itself, so reacting to
        /// the click is left to whoever holds this controller.
        /// </summary>
        public IObservable<Unit> DownloadMoreClicked => _downloadMoreButton?.AsObservable();

        /// <summary>
        /// Assigns View directly instead of loading it from a nib. The views must exist before
        /// WireEvents runs, because the subscriptions set properties on them and several push an
        /// initial value immediately.
        /// </summary>
        private void Initialize()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "RestoreTabViewModel"
            };
            View.SetBackgroundColor(UIExtensions.TabContentBackground);

            CreateAndAddViews();
            WireEvents();
        }

        /// <summary>
        /// The three creation methods only add subviews. Constraints are added afterwards in one
        /// batch because GetConstraints relates views from all three groups, and every view named
        /// in a constraint must already sit under View. LayoutSubtreeIfNeeded then resolves the
        /// frames at once.
        /// </summary>
        private void CreateAndAddViews()
        {
            CreateAndAddStatusView();

            CreateAndAddTableView();

            CreateAndAddFooterView();

            View.AddConstraints(GetConstraints());
            View.LayoutSubtreeIfNeeded();
        }

        /// <summary>
        /// Creates the top status row. The label is a non-editable, borderless, single-line text
        /// field, and text wider than the space GetConstraints allows is truncated in the middle,
        /// keeping both ends visible.
        /// </summary>
        private void CreateAndAddStatusView()
        {
            _statusIconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = nameof(_statusIconView)
            };
            _statusDetailLabel = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_statusDetailLabel),
                TextColor = UIExtensions.PrimaryTextColor
            };
            _statusDetailLabel.Cell.Wraps = false;
            _statusDetailLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _statusDetailLabel.Cell.UsesSingleLineMode = true;
            _transferItemsProgressIndicator = new TransferItemsProgressBarView
            {
                Identifier = nameof(_transferItemsProgressIndicator)
            };
            // Centered over the table and started and stopped by the TransferItemsLoading binding.
            // IsDisplayedWhenStopped false keeps it invisible while idle.
            _transferItemsLoadingIndicator = new NSProgressIndicator
            {
                Identifier = nameof(_transferItemsLoadingIndicator),
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            _itemsAddedIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = nameof(_itemsAddedIndicator)
            };

            // Sibling order decides what draws on top where frames overlap. _itemsAddedIndicator
            // shares the icon's frame and is added after it.
            View.AddSubview(_statusIconView);
            View.AddSubview(_itemsAddedIndicator);
            View.AddSubview(_statusDetailLabel);
            View.AddSubview(_transferItemsProgressIndicator);
            View.AddSubview(_transferItemsLoadingIndicator);
        }

        /// <summary>
        /// The table receives TransferItemsViewModel, the same view model that the footer's paging
        /// buttons drive and that the paging subscription watches.
        /// </summary>
        private void CreateAndAddTableView()
        {
            _transferItemsTableView = new RestoreTransferItemsTableView(_restoreTabViewModel.TransferItemsViewModel);
            // View.Frame is only an initial frame; the constraints from GetConstraints set the
            // final size and position.
            _tableScrollView = new NSScrollView(View.Frame)
            {
                DocumentView = _transferItemsTableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_tableScrollView)
            };
            // Clears the drag types registered on the scroll view so it does not act as a drop
            // destination.
            _tableScrollView.UnregisterDraggedTypes();

            View.AddSubview(_tableScrollView);
        }

        /// <summary>
        /// Builds the 80-point footer. It holds a 1-point top divider and a centered row of paging
        /// controls. A second row has the download-more button on the left and the retry, cancel
        /// and clear-history buttons on the right.
        /// </summary>
        private void CreateAndAddFooterView()
        {
            _footerView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerView)
            };
            _footerView.SetBackgroundColor(UIExtensions.FooterBackgroundColor.CGColor);

            // NSBoxCustom is what lets FillColor and BorderColor take effect. Combined with the
            // 1-point height set in GetConstraints, the box acts as a divider line.
            _footerViewTopBorder = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = UIExtensions.DividerColor,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
            };

            _clearHistoryButton = DriveButton.SecondaryButton(Resources.Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle);
            _clearHistoryButton.Identifier = nameof(_clearHistoryButton);

            _retryFailedButton = DriveButton.SecondaryButton(Resources.Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle);
            _retryFailedButton.Identifier = nameof(_retryFailedButton);

            _cancelDownloadButton = DriveButton.SecondaryButton(Resources.Strings.clouddrive_desktop_statuswindow_canceldownloadbuttontitle);
            _cancelDownloadButton.Identifier = nameof(_cancelDownloadButton);

            _downloadMoreButton = DriveButton.PrimaryButton(Resources.Strings.clouddrive_desktop_statuswindow_download_morefolders_buttontitle);
            _downloadMoreButton.Identifier = nameof(_downloadMoreButton);

            // Paging buttons
            _goFirstPageButton = DriveButton.PrimaryButton("<<");
            _goFirstPageButton.Identifier = nameof(_goFirstPageButton);

            _goPreviousPageButton = DriveButton.PrimaryButton("<");
            _goPreviousPageButton.Identifier = nameof(_goPreviousPageButton);

            _goNextPageButton = DriveButton.PrimaryButton(">");
            _goNextPageButton.Identifier = nameof(_goNextPageButton);

            _goLastPageButton = DriveButton.PrimaryButton(">>");
            _goLastPageButton.Identifier = nameof(_goLastPageButton);

            // Shows the "selected - total" text written by ManagePagingButtonsVisualStatus, for
            // example "2 - 5".
            _currentPageIndicatorLabel = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(10),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_currentPageIndicatorLabel),
                TextColor = UIExtensions.PrimaryTextColor,
            };

            _currentPageIndicatorLabel.Cell.Wraps = false;
            _currentPageIndicatorLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _currentPageIndicatorLabel.Cell.UsesSingleLineMode = true;

            // The paging controls and the action buttons share _footerView as parent, so
            // constraints can relate them to each other and to the footer.
            _footerView.AddSubview(_goFirstPageButton);
            _footerView.AddSubview(_goPreviousPageButton);
            _footerView.AddSubview(_goNextPageButton);
            _footerView.AddSubview(_goLastPageButton);
            _footerView.AddSubview(_currentPageIndicatorLabel);

            _footerView.AddSubview(_footerViewTopBorder);
            _footerView.AddSubview(_clearHistoryButton);
            _footerView.AddSubview(_retryFailedButton);
            _footerView.AddSubview(_cancelDownloadButton);
            _footerView.AddSubview(_downloadMoreButton);

            View.AddSubview(_footerView);
        }

        /// <summary>
        /// Layout from top to bottom: a 32x32 icon sits 14 points below the top and 18 from the
        /// leading edge, with the message label 10 points after it. The progress bar is 6 points
        /// under the icon at full width, the table fills the space down to the footer, and the
        /// 80-point footer is pinned to the bottom. The page label is offset -20 from the footer's
        /// vertical center and the action row +20, so the two rows are 40 points apart.
        /// </summary>
        private NSLayoutConstraint[] GetConstraints()
        {
            // The previous button sits 10 points before the page label, and the first button
            // touches it with no gap; next and last mirror this after the label. Clear history
            // sits 20 points inside the footer's trailing edge, with cancel and then retry chained
            // before it at 10-point gaps.
            return new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 14.0f),
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 18.0f),
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 32.0f),
                NSLayoutConstraint.Create(_statusIconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 32.0f),

                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.Top, 1, 0.0f),
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.Leading, 1, 0.0f),
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.Width, 1, 0.0f),
                NSLayoutConstraint.Create(_itemsAddedIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.Height, 1, 0.0f),

                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.Trailing, 1, 10.0f),
                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.CenterY, 1, 0.0f),
                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1, -10.0f),

                NSLayoutConstraint.Create(_transferItemsProgressIndicator, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _statusIconView, NSLayoutAttribute.Bottom, 1, 6.0f),
                NSLayoutConstraint.Create(_transferItemsProgressIndicator, NSLayoutAttribute.Left, NSLayoutRelation.Equal, View, NSLayoutAttribute.Left, 1, 0.0f),
                NSLayoutConstraint.Create(_transferItemsProgressIndicator, NSLayoutAttribute.Right, NSLayoutRelation.Equal, View, NSLayoutAttribute.Right, 1, 0.0f),

                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0.0f),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0.0f),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _transferItemsProgressIndicator, NSLayoutAttribute.Bottom, 1, 0.0f),
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1, 0.0f),

                NSLayoutConstraint.Create(_transferItemsLoadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.CenterX, 1, 0.0f),
                NSLayoutConstraint.Create(_transferItemsLoadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 80.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0.0f),

                //border in _footerView
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1, 0.0f),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.CenterX, 1, 0.0f),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Width, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Width, 1, 0.0f),
                NSLayoutConstraint.Create(_footerViewTopBorder, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 1.0f),

                NSLayoutConstraint.Create(_currentPageIndicatorLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0.0f),
                NSLayoutConstraint.Create(_currentPageIndicatorLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.CenterY, 1, -20.0f),

                NSLayoutConstraint.Create(_goPreviousPageButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _currentPageIndicatorLabel, NSLayoutAttribute.Leading, 1, -10.0f),
                NSLayoutConstraint.Create(_goPreviousPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _goFirstPageButton, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_goFirstPageButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _goPreviousPageButton, NSLayoutAttribute.Leading, 1, 0.0f),
                NSLayoutConstraint.Create(_goFirstPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _currentPageIndicatorLabel, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_goNextPageButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _currentPageIndicatorLabel, NSLayoutAttribute.Trailing, 1, 10.0f),
                NSLayoutConstraint.Create(_goNextPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _currentPageIndicatorLabel, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_goLastPageButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _goNextPageButton, NSLayoutAttribute.Trailing, 1, 0.0f),
                NSLayoutConstraint.Create(_goLastPageButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _currentPageIndicatorLabel, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_downloadMoreButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Leading, 1, 20.0f),
                NSLayoutConstraint.Create(_downloadMoreButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.CenterY, 1, 20),

                // Buttons
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Trailing, 1, -20.0f),
                NSLayoutConstraint.Create(_clearHistoryButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _downloadMoreButton, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_cancelDownloadButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _clearHistoryButton, NSLayoutAttribute.Leading, 1, -10.0f),
                NSLayoutConstraint.Create(_cancelDownloadButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _downloadMoreButton, NSLayoutAttribute.CenterY, 1, 0.0f),

                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _cancelDownloadButton, NSLayoutAttribute.Leading, 1, -10.0f),
                NSLayoutConstraint.Create(_retryFailedButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _downloadMoreButton, NSLayoutAttribute.CenterY, 1, 0.0f)
            };
        }

        /// <summary>
        /// Each subscription that touches a view observes on RxApp.MainThreadScheduler first. Where
        /// StartWith is used, the current state is pushed once at subscription so the UI starts in
        /// sync. When StartWith comes after ObserveOn, that first value runs synchronously on the
        /// constructing thread. The paging buttons use plain Activated handlers, which are not part
        /// of _scope. The final subscription polls CancelEnabled every second, so the cancel
        /// button's Enabled state lags by up to a second and keeps its initial state until the
        /// first tick.
        /// </summary>
        private void WireEvents()
        {
            // Created here rather than in the constructor. WireEvents must therefore run only
            // once: a second call would replace the collection, and Dispose would no longer
            // release the earlier subscriptions.
            _scope = new System.Reactive.Disposables.CompositeDisposable();

            // The current RetryErroredEnabled is applied at subscription, then each change.
            _restoreTabViewModel
                .ObservableForPropertyValue(model => model.RetryErroredEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isEnabled => _retryFailedButton.Enabled = isEnabled)
                .WithScope(_scope);

            // StartWith sits before ObserveOn here, so even the initial icon is delivered through
            // the main-thread scheduler, like later changes.
            _restoreTabViewModel.StatusMessageViewModel
                .ObservableForPropertyValue(x => x.StatusIcon)
                .StartWith(_restoreTabViewModel.StatusMessageViewModel.StatusIcon)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateStatusMessageIcon)
                .WithScope(_scope);

            // Any property change on the status view model rebuilds the whole combined message
            // rather than tracking which fields feed it. If only one count changes, the full
            // string is still rebuilt and reassigned. A null result clears the label.
            _restoreTabViewModel.StatusMessageViewModel.ObservableForAnyProperty()
                .ToUnit()
                .StartWith(Unit.Default)
                .Select(_ => _restoreTabViewModel.StatusMessageViewModel.BuildCombinedStatusMessageString())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(statusMessageString => _statusDetailLabel.StringValue = statusMessageString ?? string.Empty)
                .WithScope(_scope);

            // SelectedPage and TotalPages both affect every paging control, so a change to either
            // re-runs ManagePagingButtonsVisualStatus. That method rereads both values rather than
            // using the emitted one.
            _restoreTabViewModel.TransferItemsViewModel
                .ObservableForPropertyValue(x => x.SelectedPage)
                .Merge(_restoreTabViewModel.TransferItemsViewModel.ObservableForPropertyValue(x => x.TotalPages))
                .ToUnit()
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(Unit.Default)
                .Subscribe(_ => ManagePagingButtonsVisualStatus())
                .WithScope(_scope);

            // Either count changing recomputes the bar from the current view-model values, not
            // from the emitted value.
            _restoreTabViewModel.StatusMessageViewModel
                .ObservableForPropertyValue(x => x.CompletedItemCount)
                .Merge(_restoreTabViewModel.StatusMessageViewModel.ObservableForPropertyValue(x => x.TotalItemCount))
                .ToUnit()
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(Unit.Default)
                .Subscribe(_ => UpdateTransferProgressBar())
                .WithScope(_scope);

            // No StartWith here. The subscription just above already ran UpdateTransferProgressBar
            // once on subscribe, and that call reads TransferInProgress, so the bar's initial
            // visibility is already set.
            _restoreTabViewModel.StatusMessageViewModel
                .ObservableForPropertyValue(x => x.TransferInProgress)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateTransferProgressBar())
                .WithScope(_scope);

            // No initial value is pushed, so the spinner stays stopped and invisible until
            // TransferItemsLoading first changes.
            _restoreTabViewModel.TransferItemsViewModel
                .ObservableForPropertyValue(p => p.TransferItemsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(loading =>
                {
                    if (loading)
                    {
                        _transferItemsLoadingIndicator.StartAnimation(this);
                    }
                    else
                    {
                        _transferItemsLoadingIndicator.StopAnimation(this);
                    }
                })
                .WithScope(_scope);

            // While a cancellation is running the title shows the cancelling text, and it returns
            // to the normal cancel text afterwards; the current state is applied at subscription.
            _restoreTabViewModel
                .ObservableForPropertyValue(x => x.Cancelling)
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(_restoreTabViewModel.Cancelling)
                .Subscribe(isCancelling => _cancelDownloadButton.Title = isCancelling ?
                    Resources.Strings.clouddrive_desktop_statuswindow_cancelingdownloadbuttontitle :
                    Resources.Strings.clouddrive_desktop_statuswindow_canceldownloadbuttontitle)
                .WithScope(_scope);

            // These are semantic button action observables
            // mouse events plus command / button state
            _retryFailedButton.AsObservable()
                .PublishIntent(() => new UI.Intents.RetryErroredDownloadsIntent())
                .WithScope(_scope);
            // Like the retry button above, each click publishes an intent newly built by the given
            // factory. Nothing in this class handles these intents.
            _clearHistoryButton.AsObservable()
                .PublishIntent(() => new UI.Intents.ClearCompletedDownloadsIntent())
                .WithScope(_scope);

            //cancel pending downloads button + command
            _cancelPendingDownloadCommand = UIExtensions.CreateCommand<CancelManualDownloadsCommand, RestoreTab.RestoreTabViewModel>(_restoreTabViewModel);
           // Each click executes the command on the main thread with a null parameter. The
           // button's Enabled state is set separately, by the one-second CancelEnabled poll at the
           // end of this method.
           _cancelDownloadButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _cancelPendingDownloadCommand.Execute(null))
                .WithScope(_scope);

            // Paging goes through TransferItemsViewModel. The resulting SelectedPage change
            // returns through the paging subscription above, which refreshes the buttons and the
            // label.
            _goFirstPageButton.Activated += (sender, e) =>
            {
                _restoreTabViewModel.TransferItemsViewModel.SelectFirstPage();
            };
            _goPreviousPageButton.Activated += (sender, e) =>
            {
                _restoreTabViewModel.TransferItemsViewModel.SelectPreviousPage();
            };
            _goNextPageButton.Activated += (sender, e) =>
            {
                _restoreTabViewModel.TransferItemsViewModel.SelectNextPage();
            };
            _goLastPageButton.Activated += (sender, e) =>
            {
                _restoreTabViewModel.TransferItemsViewModel.SelectLastPage();
            };

            //cancel timer + command
            Observable.Interval(TimeSpan.FromSeconds(1))
                .Select(_ => _restoreTabViewModel.CancelEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isCancelButtonEnabled => _cancelDownloadButton.Enabled = isCancelButtonEnabled)
                .WithScope(_scope);
        }

        /// <summary>
        /// Pages are treated as 1-based. With SelectedPage 1 and TotalPages 3, first and previous
        /// are disabled, next and last are enabled, and the label reads "1 - 3"; on page 3 of 3 the
        /// reverse holds. When TotalPages is 0, all five controls are hidden, though their Enabled
        /// state and the label text are still written.
        /// </summary>
        private void ManagePagingButtonsVisualStatus()
        {
            // Only TotalPages decides visibility. A single page of 1 leaves the controls visible
            // with all four buttons disabled, since 1 > 1 and 1 < 1 are both false.
            bool hasNoItems = _restoreTabViewModel.TransferItemsViewModel.TotalPages == 0;
            _goFirstPageButton.Hidden = hasNoItems;
            _goPreviousPageButton.Hidden = hasNoItems;
            _goNextPageButton.Hidden = hasNoItems;
            _goLastPageButton.Hidden = hasNoItems;
            _currentPageIndicatorLabel.Hidden = hasNoItems;

            _goFirstPageButton.Enabled = _goPreviousPageButton.Enabled = _restoreTabViewModel.TransferItemsViewModel.SelectedPage > 1;
            _goNextPageButton.Enabled = _goLastPageButton.Enabled = _restoreTabViewModel.TransferItemsViewModel.SelectedPage < _restoreTabViewModel.TransferItemsViewModel.TotalPages;

            _currentPageIndicatorLabel.StringValue = $"{_restoreTabViewModel.TransferItemsViewModel.SelectedPage} - {_restoreTabViewModel.TransferItemsViewModel.TotalPages}";
        }

        /// <summary>
        /// Transferring and Waiting share the downloading icon. Any other enum value throws
        /// NotImplementedException, so a new TransferStatusMessageIcon member needs a case here
        /// before it can reach this binding.
        /// </summary>
        private void UpdateStatusMessageIcon(TransferStatusMessageIcon transferStatusMessageIcon)
        {
            switch (transferStatusMessageIcon)
            {
                case TransferStatusMessageIcon.Transferring:
                case TransferStatusMessageIcon.Waiting:
                    _statusIconView.Image = _downloadingIcon;
                    break;
                case TransferStatusMessageIcon.Canceled:
                    _statusIconView.Image = _canceledIcon;
                    break;
                case TransferStatusMessageIcon.CompletedWithErrors:
                    _statusIconView.Image = _completeWithErrorsIcon;
                    break;
                case TransferStatusMessageIcon.Succeeded:
                    _statusIconView.Image = _successIcon;
                    break;
                default:
                    throw new NotImplementedException($"No mapping implemented for {transferStatusMessageIcon}");
            }
        }

        /// <summary>
        /// Progress is CompletedItemCount divided by TotalItemCount as a fraction from 0 to 1; for
        /// example, 3 of 12 gives 0.25. A zero total gives 0 instead of a division by zero. When no
        /// transfer is in progress, the bar is hidden and its last progress value is left as it
        /// was.
        /// </summary>
        private void UpdateTransferProgressBar()
        {
            var transferInProgress = _restoreTabViewModel.StatusMessageViewModel.TransferInProgress;

            if (transferInProgress)
            {
                // Casting the numerator to float forces floating-point division, so partial
                // progress such as 3/12 is not truncated to 0.
                var progress = _restoreTabViewModel.StatusMessageViewModel.TotalItemCount == 0
                    ? 0.0f
                    : (float)_restoreTabViewModel.StatusMessageViewModel.CompletedItemCount / _restoreTabViewModel.StatusMessageViewModel.TotalItemCount;
                _transferItemsProgressIndicator.UpdateProgress(progress);
            }

            _transferItemsProgressIndicator.Hidden = !transferInProgress;
        }

        /// <summary>
        /// Disposes _scope first so the subscriptions stop before the views they update are
        /// disposed. Each subview follows, with _footerView after the controls it contains. The
        /// view model and the shared static icons are not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _statusIconView?.Dispose();
                _statusDetailLabel?.Dispose();
                _transferItemsLoadingIndicator?.Dispose();
                _transferItemsProgressIndicator?.Dispose();
                _itemsAddedIndicator?.Dispose();
                _transferItemsTableView?.Dispose();
                _tableScrollView?.Dispose();
                _footerViewTopBorder?.Dispose();
                _clearHistoryButton?.Dispose();
                _cancelDownloadButton?.Dispose();
                _retryFailedButton?.Dispose();
                _downloadMoreButton?.Dispose();
                _goFirstPageButton?.Dispose();
                _goPreviousPageButton?.Dispose();
                _goNextPageButton?.Dispose();
                _goLastPageButton?.Dispose();
                _currentPageIndicatorLabel?.Dispose();
                _footerView?.Dispose();
            }

            // The fields are cleared whether or not disposing is true, dropping the controller's
            // references even on the path where managed objects are not disposed. After this,
            // DownloadMoreClicked returns null.
            _scope = null;
            _statusIconView = null;
            _statusDetailLabel = null;
            _transferItemsLoadingIndicator = null;
            _transferItemsProgressIndicator = null;
            _itemsAddedIndicator = null;
            _transferItemsTableView = null;
            _tableScrollView = null;
            _footerViewTopBorder = null;
            _clearHistoryButton = null;
            _cancelDownloadButton = null;
            _retryFailedButton = null;
            _downloadMoreButton = null;
            _goFirstPageButton = null;
            _goPreviousPageButton = null;
            _goNextPageButton = null;
            _goLastPageButton = null;
            _currentPageIndicatorLabel = null;
            _footerView = null;

            base.Dispose(disposing);
        }
    }
}
