/*
 * Lays out the error window's content: a scrollable error table that fills the view above a
 * 40-point footer holding Retry All and Close buttons. The footer is built first because the
 * table's scroll view is pinned above it. The button click streams are exposed for a controller to
 * subscribe to, and ReloadTable loads a new item collection into the existing table.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.UI.Controls;


namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class ErrorView<TDisplayItem> : NSView where TDisplayItem : IDisplayItem
    {
        private NSView _footerView;
        private DriveButton _closeButton;
        private DriveButton _retryAllButton;
        private BackupsErrorTableView<TDisplayItem> _tableView;
        private NSScrollView _tableScrollView;

        public ErrorView(ErrorWindowViewModel viewModel, RangeObservableCollection<TDisplayItem> displayItems)
        {
            Guard.NotNull(viewModel, nameof(viewModel))
                     .NotNull(displayItems, nameof(displayItems));
            
            // Turns on layer backing for this view and lets its subviews draw into the view's
            // layer.
            WantsLayer = true;
            CanDrawSubviewsIntoLayer = true;
            this.SetBackgroundColor(UIExtensions.WindowBackgroundColor);

            // The order matters: AddTable constrains the scroll view to sit above _footerView, so
            // the footer must already exist.
            AddFooter();

            AddTable(viewModel, displayItems);
        }

        /// <summary>
        /// Each stream is null when its button field is null, as after Dispose.
        /// </summary>
        public IObservable<System.Reactive.Unit> RetryAllButtonClick => _retryAllButton?.AsObservable();
        public IObservable<System.Reactive.Unit> CloseButtonClick => _closeButton?.AsObservable();

        public void ReloadTable(RangeObservableCollection<TDisplayItem> displayItems)
        {
            Guard.NotNull(displayItems, nameof(displayItems));
            
            // Does nothing once Dispose has cleared _tableView.
            _tableView?.LoadTable(displayItems);
        }
        
        private void AddTable(ErrorWindowViewModel viewModel, RangeObservableCollection<TDisplayItem> displayItems)
        {
            _tableView = new BackupsErrorTableView<TDisplayItem>(viewModel);
            _tableView.LoadTable(displayItems);
            // The initial frame is only a starting size; the constraints below decide the real
            // layout.
            _tableScrollView = new NSScrollView(Frame)
                    {
                        DocumentView = _tableView,
                        Identifier = nameof(_tableScrollView),
                        TranslatesAutoresizingMaskIntoConstraints = false,
                        HasHorizontalScroller = true,
                        HasVerticalScroller = true,
                        AutohidesScrollers = true,
                        ScrollerStyle = NSScrollerStyle.Overlay,
                        HorizontalScrollElasticity = NSScrollElasticity.Automatic,
                        BorderType = NSBorderType.NoBorder
                    };
                
            // Removes the scroll view's registered drag types so that it does not act as a drop
            // target.
            _tableScrollView.UnregisterDraggedTypes();
            AddSubview(_tableScrollView);
            // Pins the scroll view to the left, right and top edges, with its bottom resting on
            // the footer.
            AddConstraints(_tableScrollView.SameLeadingAs(this),
                           _tableScrollView.SameTrailingAs(this),
                           _tableScrollView.SameTopAs(this),
                           _tableScrollView.Above(_footerView));
        }
        
        private void AddFooter()
        {
            _footerView  = new NSView
                {
                    Identifier = nameof(_footerView),
                    TranslatesAutoresizingMaskIntoConstraints = false
                };
            _footerView.SetBackgroundColor(UIExtensions.MainWindowFooterColor);
            _retryAllButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_retryall);
            _closeButton    = DriveButton.SecondaryButton(Strings.clouddrive_desktop_close);
            
            _footerView.AddSubview(_retryAllButton);
            _footerView.AddSubview(_closeButton);

            AddSubview(_footerView);
            // Retry All sits 12 points in from the footer's right edge and Close sits 12 points to
            // its left, both centered vertically; the footer spans the full width along the
            // bottom.
            AddConstraints(
                           _retryAllButton.SameTrailingAs(_footerView).Plus(-12f),
                           _retryAllButton.CenteredVertically(_footerView),
                           _closeButton.ToTheLeftOf(_retryAllButton).Plus(-12f),
                           _closeButton.CenteredVertically(_footerView),
                           _footerView.SameLeadingAs(this),
                           _footerView.SameTrailingAs(this),
                           _footerView.SameBottomAs(this),
                           _footerView.WithHeight(40f));
        }

        /// <summary>
        /// Subviews are disposed only on explicit disposal, but the fields are cleared in both
        /// cases, so the click properties and ReloadTable see null afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _closeButton?.Dispose();
                _retryAllButton?.Dispose();
                _footerView?.Dispose();
                _tableView?.Dispose();
                _tableScrollView?.Dispose();
            }

            _footerView = null;
            _closeButton = null;
            _retryAllButton = null;
            _tableView = null;
            _tableScrollView = null;
            base.Dispose(disposing);
        }
    }
}
