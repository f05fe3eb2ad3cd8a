/*
 * Shows either a scrollable table of popup notifications or a single "nothing new" label, and
 * switches between them whenever the view model's notification collection changes. Initialize
 * subscribes to the collection's CollectionChanged event, moves each event onto the main thread
 * and calls ToggleViews. It also calls ToggleViews once directly, so the starting state is drawn.
 * ShowNotifications and HideNotifications each take down the other branch's subviews and
 * constraints before adding their own, so only one branch is attached at a time. After showing the
 * table, ReevaluateHeightConstraint sizes the scroll view up to a cap that depends on whether a
 * "This day" notification exists.
 */
using System;
using System.Collections.Specialized;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using NullGuard;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.PopupNotificationCenter;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class NotificationsView : NSView
    {
        public const float TextNotificationRowHeight = 50.0f;
        public const float ThisDayNotificationRowHeight = 225.0f;

        /// <summary>
        /// Added to each row height below to get the height one row takes up in the list.
        /// </summary>
        private const float MarginHeight = 2f;

        // text notification with margin -> 50 + 2;
        private const float HeightOfTextNotification = TextNotificationRowHeight + MarginHeight;

        // "On This day" notification with margin -> 225 + 2;
        private const float HeightOfThisDayNotification = ThisDayNotificationRowHeight + MarginHeight;

        // max height with header -> HeightOfThisDayNotification + header_size
        private const float MaxHeightWithThisDayNotification = HeightOfThisDayNotification + 104;

        // max height without header -> HeightOfTextNotification + header_size
        private const float MaxHeightWithoutThisDayNotification = HeightOfTextNotification + 104;

        /// <summary>
        /// Supplies Notifications and HasThisDayNotification; this view reads it but never disposes
        /// it.
        /// </summary>
        private readonly StatusPopupViewModel _statusPopupViewModel;

        /// <summary>
        /// Disposing this subscription makes FromEventPattern remove the handler from
        /// CollectionChanged again.
        /// </summary>
        private IDisposable _collectionChangedSubscription;

        /// <summary>
        /// Label and constraints for the empty state, kept in fields so ShowNotifications can find
        /// and remove them later.
        /// </summary>
        private NSTextField _noNewNotificationsView;
        private NSLayoutConstraint[] _noNewNotificationsViewConstraints;

        /// <summary>
        /// Created inside the constraint array in ShowNotifications; ReevaluateHeightConstraint
        /// only rewrites its Constant.
        /// </summary>
        private NSLayoutConstraint _notificationViewHeightConstraint;
        private NotificationsTableView _notificationsTableView;
        private NSScrollView _notificationsScrollView;
        private NSLayoutConstraint[] _notificationsTableViewConstraints;

        public NotificationsView([AllowNull] StatusPopupViewModel statusPopupViewModel)
        {
            // [AllowNull] turns off NullGuard's generated check for this parameter, so null is
            // rejected by hand here instead.
            if (statusPopupViewModel == null) throw new ArgumentNullException(nameof(statusPopupViewModel));
            _statusPopupViewModel = statusPopupViewModel;
            Initialize();
        }

        private void Initialize()
        {
            this.SetBackgroundColor(UIExtensions.WindowBackgroundColor);
            TranslatesAutoresizingMaskIntoConstraints = false;

            // ObserveOn(RxApp.MainThreadScheduler) is needed because ToggleViews adds and removes
            // AppKit views, which must happen on the main thread.
            _collectionChangedSubscription = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => _statusPopupViewModel.Notifications.CollectionChanged += h,
                    h => _statusPopupViewModel.Notifications.CollectionChanged -= h
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Every kind of change (add, remove, reset) is handled the same way, by
                    // re-reading the whole collection.
                    ToggleViews(_statusPopupViewModel.Notifications);
                });

            // The event only reports later changes, so the current contents are applied once here.
            ToggleViews(_statusPopupViewModel.Notifications);
        }

        private void ToggleViews(SortedObservableCollection<INotification> notifications)
        {
            // A count of zero shows the label; one or more items shows the table.
            if (notifications.Count > 0)
            {
                ShowNotifications(notifications);
            }
            else
            {
                HideNotifications();
            }
        }

        private void HideNotifications()
        {
            // remove notifications elements
            if (_notificationsTableViewConstraints != null)
            {
                // The constraints are removed from this view first, and then the scroll view and
                // table are detached and disposed; clearing the fields makes the next
                // ShowNotifications build new instances through its ?? checks.
                RemoveConstraints(_notificationsTableViewConstraints);
            }
            _notificationsScrollView?.RemoveFromSuperview();
            _notificationsTableView?.Dispose();
            _notificationsScrollView?.Dispose();

            _notificationsTableViewConstraints = null;
            _notificationsTableView = null;
            _notificationsScrollView = null;

            // add "there is nothing new" view
            _noNewNotificationsView = _noNewNotificationsView ?? new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.LightFontColor,
                Font = NSFont.SystemFontOfSize(12),
                Identifier = nameof(_noNewNotificationsView),
                StringValue = Resources.Strings.clouddrive_desktop_statuspopup_nonotifications
            };
            // The label is created only when the field is null; ShowNotifications clears the
            // field, so a label disposed there is never reused.
            AddSubview(_noNewNotificationsView);
            // Pins the label 17 from the top, 20 from the leading edge and 17 above the bottom (a
            // constant of -17 on Bottom). It has no height constraint, so this view's height
            // becomes the label's own height plus 34.
            _noNewNotificationsViewConstraints = _noNewNotificationsViewConstraints ?? new[]
            {
                NSLayoutConstraint.Create(_noNewNotificationsView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Top,
                    1, 17),
                NSLayoutConstraint.Create(_noNewNotificationsView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1, 20),
                NSLayoutConstraint.Create(_noNewNotificationsView,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Bottom,
                    1, -17)
            };
            AddConstraints(_noNewNotificationsViewConstraints);

            // Applies the new layout right away, so the popup resizes to the label at once.
            LayoutSubtreeIfNeeded();
        }

        private void ShowNotifications(SortedObservableCollection<INotification> notifications)
        {
            // remove "there is nothing new" view
            if (_noNewNotificationsViewConstraints != null)
            {
                // Mirror of HideNotifications: the label's constraints and view are removed and
                // disposed before the table branch is built.
                RemoveConstraints(_noNewNotificationsViewConstraints);
            }

            _noNewNotificationsView?.RemoveFromSuperview();
            _noNewNotificationsView?.Dispose();

            _noNewNotificationsViewConstraints = null;
            _noNewNotificationsView = null;

            // add and configure notifications elements
            _notificationsTableView = _notificationsTableView ?? new NotificationsTableView(_statusPopupViewModel);

            // The table is the scroll view's document; scrolling is vertical only, with no elastic
            // bounce and an overlay scroller that hides when nothing overflows.
            _notificationsScrollView = _notificationsScrollView ?? new NSScrollView
            {
                DocumentView = _notificationsTableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = false,
                HasVerticalScroller = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                VerticalScrollElasticity = NSScrollElasticity.None,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                BorderType = NSBorderType.NoBorder,
                Identifier = nameof(_notificationsScrollView)
            };

            AddSubview(_notificationsScrollView);

            // The table is reloaded and laid out before the height is worked out, so its
            // IntrinsicContentSize already matches the new rows when ReevaluateHeightConstraint
            // reads it.
            _notificationsTableView.Reload(notifications);
            LayoutSubtreeIfNeeded();

            // Pins the scroll view to all four edges and adds a fixed height that starts at
            // TextNotificationRowHeight (50). The array is built only once, so
            // _notificationViewHeightConstraint keeps pointing at the same constraint on later
            // calls.
            _notificationsTableViewConstraints = _notificationsTableViewConstraints ?? new[]
            {
                NSLayoutConstraint.Create(_notificationsScrollView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Top,
                    1, 0),
                NSLayoutConstraint.Create(_notificationsScrollView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1, 0),
                NSLayoutConstraint.Create(_notificationsScrollView,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1, 0),
                NSLayoutConstraint.Create(_notificationsScrollView,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Bottom,
                    1, 0),
                _notificationViewHeightConstraint = NSLayoutConstraint.Create(_notificationsScrollView,
                    NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal,
                    null,
                    NSLayoutAttribute.NoAttribute,
                    1, TextNotificationRowHeight),
            };

            AddConstraints(_notificationsTableViewConstraints);

            // Runs after the constraints are in place, because it changes the height constraint
            // they contain.
            ReevaluateHeightConstraint();
        }

        private void ReevaluateHeightConstraint()
        {
            // The cap is 331 (225 + 2 + 104) when a "This day" notification exists, and 156 (50 +
            // 2 + 104) otherwise.
            var maxHeightWithThisDayNotification = _statusPopupViewModel.HasThisDayNotification
                ? MaxHeightWithThisDayNotification
                : MaxHeightWithoutThisDayNotification;
            var extraHeightConstraint = maxHeightWithThisDayNotification;

            // if there is some height requirement, ignore maxHeightWithThisDayNotification
            if (_notificationsTableView.IntrinsicContentSize.Height > 1)
            {
                // The table's own height is used when it is smaller than the cap. For example,
                // with a cap of 156, a table reporting 104 gets 104, while one reporting 520 is
                // held at 156 and the rest scrolls. A height of 1 or less keeps the cap.
                extraHeightConstraint = (float)Math.Min(extraHeightConstraint,
                    _notificationsTableView.IntrinsicContentSize.Height);
            }

            // Changing Constant in place is enough; Auto Layout picks up the new value on its next
            // pass.
            _notificationViewHeightConstraint.Constant = (nfloat)extraHeightConstraint;
        }

        /// <summary>
        /// The subscription is disposed first, so no further collection event can reach ToggleViews
        /// while the views are being released. The fields are cleared whether or not disposing is
        /// true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _collectionChangedSubscription?.Dispose();
                _noNewNotificationsView?.Dispose();
                _notificationsTableView?.Dispose();
                _notificationsScrollView?.Dispose();
            }

            _collectionChangedSubscription = null;
            _noNewNotificationsView = null;
            _noNewNotificationsViewConstraints = null;
            _notificationsTableView = null;
            _notificationsScrollView = null;
            _notificationsTableViewConstraints = null;
            base.Dispose(disposing);
        }
    }
}
