/*
 * Builds the status popup's AppKit view tree in code from one view model. The tree is a vertical
 * stack of a header, a content stack and a quota footer. The content stack holds the stats table,
 * a notifications header band and the notifications list. Everything is created once from the
 * constructor and fixed by layout constraints to a 400-point width. ViewWillAppear only tints the
 * hosting superview, and Dispose empties and disposes the subviews, then clears every reference.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using System;
using Serilog;
using NullGuard;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public class StatusPopupViewController : NSViewController
    {
        /// <summary>
        /// This one view model feeds the header, stats table, notifications view and footer, which
        /// take its AppStatus and AccountInfo.
        /// </summary>
        private readonly StatusPopupViewModel _statusPopupViewModel;

        private StatusPopupHeaderView _headerView;
        private NSStackView _statusPopupContentView;
        private StatsTableView _statsTableView;
        private NSView _notificationsHeaderView;
        private NSTextField _notificationsHeader;
        private NotificationsView _notificationsView;
        private Controls.QuotaUsageView _footerView;

        public StatusPopupViewController(StatusPopupViewModel statusPopupViewModel)
        {
            if (statusPopupViewModel == null) throw new ArgumentNullException(nameof(statusPopupViewModel));

            _statusPopupViewModel = statusPopupViewModel;

            // The view is built right here in the constructor, so View already exists when a
            // popover takes this controller.
            Initialize();
        }

        private void Initialize()
        {
            // With autoresizing-mask translation off, only the explicit constraints added below
            // decide this view's size.
            View = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0.0f,
                Identifier = nameof(StatusPopupViewController),
            };

            AddSubViews();
        }

        private void AddSubViews()
        {
            _headerView = new StatusPopupHeaderView(_statusPopupViewModel.AppStatus, _statusPopupViewModel.AccountInfo);

            // The content area is forced to the Aqua appearance, whatever appearance the rest of
            // the window uses.
            _statusPopupContentView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0.0f,
                Identifier = nameof(_statusPopupContentView),
                Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua),
                EdgeInsets = new NSEdgeInsets()
            };

            _statsTableView = new StatsTableView(_statusPopupViewModel);

            _notificationsHeader = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.SecondaryButtonColor,
                Font = NSFont.BoldSystemFontOfSize(12.0f),
                Identifier = nameof(_notificationsHeader),
                StringValue = Strings.clouddrive_desktop_statuspopup_notifications
            };

            _notificationsHeaderView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_notificationsHeaderView)
            };
            _notificationsHeaderView.SetBackgroundColor(UIExtensions.TabContentBackground);

            _notificationsHeaderView.AddSubview(_notificationsHeader);
            // The label is centred vertically and inset 20 points from the leading edge, inside a
            // band that is given a height of 25 below.
            _notificationsHeaderView.AddConstraints(
                _notificationsHeader.CenteredVertically(_notificationsHeaderView),
                _notificationsHeader.SameLeadingAs(_notificationsHeaderView).Plus(20));

            _notificationsView = new NotificationsView(_statusPopupViewModel);
            _notificationsView.SetBackgroundColor(UIExtensions.WindowBackgroundColor);

            // The stats table is not arranged by the stack directly. The stack holds this
            // container, and the table is pinned to fill it further down.
            var statsTableContainer = new NSView()
            {
                Identifier = "statsTableContainer",
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            statsTableContainer.AddSubview(_statsTableView);
            // The array order is the top-to-bottom order of the content area.
            _statusPopupContentView.SetViews(new NSView[] {statsTableContainer, _notificationsHeaderView, _notificationsView}, NSStackViewGravity.Top);
            _statusPopupContentView.SetBackgroundColor(UIExtensions.WindowBackgroundColor);

            _footerView = new Controls.QuotaUsageView(_statusPopupViewModel.AccountInfo, minified: true);

            ((NSStackView)View).SetViews(
                new NSView[] { _headerView, _statusPopupContentView, _footerView },
                NSStackViewGravity.Top);

            // This is added after the container joins the stack, and it fills the container with
            // zero inset on every edge.
            statsTableContainer.AddConstraints(_statsTableView.FillingView(statsTableContainer, constant: 0.0f));

            // Vertically the layout is a chain: a 50-point header at the top, the content stack
            // between header and footer, and a 65-point footer at the bottom. Because the
            // content's bottom equals the notifications view's bottom, the list runs down to the
            // footer.
            View.AddConstraints(
                View.WithWidth(400),
                _headerView.WithHeight(50),
                _headerView.SameLeadingAs(View),
                _headerView.SameTrailingAs(View),
                _headerView.SameTopAs(View),

                _statusPopupContentView.Below(_headerView),
                _statusPopupContentView.SameLeadingAs(View),
                _statusPopupContentView.SameTrailingAs(View),
                _statusPopupContentView.Above(_footerView),
                _statusPopupContentView.SameBottomAs(_notificationsView),

                _notificationsHeaderView.WithHeight(25),
                _notificationsHeaderView.SameLeadingAs(_statusPopupContentView),
                _notificationsHeaderView.SameTrailingAs(_statusPopupContentView),
                _notificationsView.SameLeadingAs(_statusPopupContentView),
                _notificationsView.SameTrailingAs(_statusPopupContentView),

                _footerView.WithHeight(65),
                _footerView.SameLeadingAs(View),
                _footerView.SameTrailingAs(View),
                _footerView.SameBottomAs(View));
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Superview is only set once the view sits in a popover window, so the
            // null-conditional skips tinting before that.
            View.Superview?.SetBackgroundColor(UIExtensions.WindowChromeColor);
        }

        /// <summary>
        /// Subviews are disposed only when disposing is true, but the fields are nulled on both
        /// paths before the base runs.
        /// </summary>
        protected override void Dispose([AllowNull] bool disposing)
        {
            if (disposing)
            {
                View?.RemoveAllSubviews();
                _headerView?.Dispose();
                _statsTableView?.Dispose();
                _notificationsHeaderView?.Dispose();
                _notificationsHeader?.Dispose();
                _notificationsView?.Dispose();
                // The content stack is emptied of its arranged children before it is disposed.
                _statusPopupContentView?.RemoveAllSubviews();
                _statusPopupContentView?.Dispose();
                _footerView?.Dispose();
            }

            _headerView = null;
            _statusPopupContentView = null;
            _statsTableView = null;
            _footerView = null;
            _notificationsHeaderView = null;
            _notificationsHeader = null;
            _notificationsView = null;

            base.Dispose(disposing);
        }
    }
}
