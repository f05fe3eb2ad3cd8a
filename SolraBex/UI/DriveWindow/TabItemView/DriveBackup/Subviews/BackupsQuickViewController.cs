/*
 * Lays out the backup overview panel: a 40 pt header at the top, the scrollable table of scheduled
 * backups, and a 50 pt drag-and-drop hint bar at the bottom, all with Auto Layout constraints. Two
 * view-model subscriptions change the layout at runtime. One adds or removes a one-time backup
 * item view in the 70 pt gap above the bar. The other rebuilds an add-backup panel under the
 * header whenever the aggregated transfer state lacks scheduled backups. Runtime views keep their
 * constraint arrays so they can be removed exactly, and Dispose releases subscriptions first, then
 * the child views.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using CoreGraphics;
using ReactiveUI;
using NullGuard;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
    public class BackupsQuickViewController : NSViewController
    {
        /// <summary>
        /// Composite of both view-model subscriptions returned by WireEvents; disposed first in
        /// Dispose.
        /// </summary>
        readonly IDisposable _eventsSubscriptions;

        NSView _headerContainer;
        NSTextField _scheduledBackupItemsTitle;
        BackupItemsTableView _scheduledBackupItemsTableView;
        NSScrollView _scheduledBackupTableScrollView;
        NSView _dragDropContainerView;
        NSTextField _dragDropText;
        OneTimeBackupItemView _oneTimeBackupItemView;
        /// <summary>
        /// Kept so the one-time item view's constraints can be taken off the root view when the
        /// item goes away.
        /// </summary>
        NSLayoutConstraint[] _oneTimeBackupItemViewConstraints;
        AddBackupItemViewController _addBackupItemViewController;
        NSView _addBackupItemView;
        /// <summary>
        /// The add-backup panel, its controller and its constraints are recreated on each
        /// transfer-state update, so all three are tracked to tear the old ones down.
        /// </summary>
        NSLayoutConstraint[] _addBackupItemViewConstraints;

        public BackupsQuickViewController([AllowNull] BackupScreenViewModel backupScreenViewModel)
        {
            if (backupScreenViewModel == null) throw new ArgumentNullException(nameof(backupScreenViewModel), "[NullGuard] backupScreenViewModel is null.");

            // The root view resizes with its superview through the autoresizing mask, while every
            // child uses explicit constraints.
            View = new NSView
            {
                AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable,
                Identifier = "BackupsQuickViewController"
            };

            InitHeaderView();
            InitDragDropInformationView();
            // Must follow the header and drag-drop setup, because the table's constraints
            // reference _headerContainer and _dragDropContainerView, which would otherwise still
            // be null.
            InitBackupItemsTable(backupScreenViewModel.BackupItemsViewModel);
            // Wired last, so the handlers find the header, scroll view and drag-drop bar already
            // in place to constrain against.
            _eventsSubscriptions = WireEvents(backupScreenViewModel);
        }

        IDisposable WireEvents(BackupScreenViewModel backupScreenViewModel)
        {
            var disposables = new CompositeDisposable();

            // Each change of OneTimeBackupItem adds or removes the one-time item view on the main
            // thread.
            backupScreenViewModel.BackupItemsViewModel.ObservableForPropertyValue(x => x.OneTimeBackupItem)
                                 .ObserveOn(RxApp.MainThreadScheduler)
                                 .Subscribe(item => ToggleOneTimeBackupItemView(item, backupScreenViewModel.BackupItemsViewModel))
                                 .WithScope(disposables);

            // Each change of the aggregated transfer state rebuilds the add-backup panel on the
            // main thread.
            backupScreenViewModel.GlobalBackupTransferState.ObservableForPropertyValue(x => x.AggregatedBackupTransferState)
                                 .ObserveOn(RxApp.MainThreadScheduler)
                                 .Subscribe(currentState => OnBackupTransferStateUpdated(currentState, backupScreenViewModel))
                                 .WithScope(disposables);

            return disposables;
        }

        void InitHeaderView()
        {
            _headerContainer = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_headerContainer) };

            // A read-only, borderless label; middle truncation keeps both ends of a long title
            // visible.
            _scheduledBackupItemsTitle = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_scheduledBackupItemsTitle),
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.SystemFontOfSize(12),
                StringValue = Strings.clouddrive_desktop_backup_scheduledbackupheader
            };

            _headerContainer.AddSubview(_scheduledBackupItemsTitle);
            View.AddSubview(_headerContainer);

            // The header spans the full width at the top with a fixed 40 pt height; the title is
            // centred vertically and inset 10 pt from the leading edge.
            View.AddConstraints(new[]
            {
                //----------------
                // _headerContainer Constraints
                //----------------
                
                // NSLayoutConstraint.Create(item, attribute, relatedBy, toItem, attribute, multiplier, constant);

                // {Leading, Trailing, Top} = {View, View, View}; Height = 40;
                NSLayoutConstraint.Create(_headerContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_headerContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_headerContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_headerContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 40),

                //----------------
                // _scheduledBackupItemsTitle Constraints
                //----------------
                NSLayoutConstraint.Create(_scheduledBackupItemsTitle, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerContainer, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_scheduledBackupItemsTitle, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _headerContainer, NSLayoutAttribute.Leading, 1, 10),
            });
        }

        void InitBackupItemsTable(BackupItemsViewModel backupItemsViewModel)
        {
            _scheduledBackupItemsTableView = new BackupItemsTableView(backupItemsViewModel);

            // The initial frame is only a starting value, since constraints position the scroll
            // view once autoresizing translation is off.
            _scheduledBackupTableScrollView = new NSScrollView(View.Frame)
            {
                DocumentView = _scheduledBackupItemsTableView,
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = true,
                HasVerticalScroller = true,
                HorizontalScrollElasticity = NSScrollElasticity.None,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                Identifier = nameof(_scheduledBackupTableScrollView)
            };

            View.AddSubview(_scheduledBackupTableScrollView);

            // Vertical chain: header bottom at 40, then the scroll view, then a 70 pt gap, then
            // the 50 pt bar. The gap matches the one-time item view's 10 pt spacing plus 60 pt
            // height (10 + 60 = 70).
            View.AddConstraints(new[]
            {
                //----------------
                // _scheduledBackupTableScrollView Constraints
                //----------------

                // ({Leading, Trailing} = {View, View})
                // Top = _headerContainer.Bottom
                // Bottom = 70 above the top of _dragDropContainerView

                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerContainer, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_scheduledBackupTableScrollView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _dragDropContainerView, NSLayoutAttribute.Top, 1, -70)
            });
        }

        void InitDragDropInformationView()
        {
            _dragDropContainerView = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_dragDropContainerView) };
            // The bar is filled with the app's blue, and the label on it uses white text.
            _dragDropContainerView.SetBackgroundColor(UIExtensions.CloudDriveBlue);

            _dragDropText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_dragDropText),
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(12),
                StringValue = Strings.clouddrive_desktop_backupscreen_dragdrop_message
            };
            // A compression resistance of 1 lets the text shrink and truncate in the middle rather
            // than break the 10 pt side insets set below.
            _dragDropText.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

            _dragDropContainerView.AddSubview(_dragDropText);
            View.AddSubview(_dragDropContainerView);

            // The bar is 50 pt high and pinned to the bottom and both sides; the text is centred,
            // with at least 10 pt between it and either edge.
            View.AddConstraints(new[]
            {
                //----------------
                // _dragDropContainerView Constraints
                //----------------
                NSLayoutConstraint.Create(_dragDropContainerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
                NSLayoutConstraint.Create(_dragDropContainerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_dragDropContainerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_dragDropContainerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0),

                //----------------
                // _dragDropText Constraints
                //----------------
                NSLayoutConstraint.Create(_dragDropText, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _dragDropContainerView, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_dragDropText, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _dragDropContainerView, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_dragDropText, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, _dragDropContainerView, NSLayoutAttribute.Leading, 1, 10),
                NSLayoutConstraint.Create(_dragDropText, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _dragDropContainerView, NSLayoutAttribute.Trailing, 1, -10)
            });
        }

        void ToggleOneTimeBackupItemView([AllowNull] IBackupItem oneTimeBackupItem, BackupItemsViewModel backupItemsViewModel)
        {
            // A null item means no one-time backup, so the view and its stored constraints are
            // removed from the root view.
            if (oneTimeBackupItem == null)
            {
                _oneTimeBackupItemView?.RemoveFromSuperview();
                _oneTimeBackupItemView?.Dispose();

                if (_oneTimeBackupItemViewConstraints != null)
                {
                    View.RemoveConstraints(_oneTimeBackupItemViewConstraints);
                }
            }
            else
            {
                // A new view is created for a non-null item; its click callback runs
                // SelectBackupCommand with this same item.
                _oneTimeBackupItemView = new OneTimeBackupItemView();
                _oneTimeBackupItemView.SetContext(oneTimeBackupItem, () => backupItemsViewModel.SelectBackupCommand.Execute(oneTimeBackupItem),
                                                  backupItemsViewModel.GlobalBackupTransferState, UIExtensions.WhiteButtonColor);

                View.AddSubview(_oneTimeBackupItemView);

                // These constraints fill the 70 pt gap exactly: the top sits 10 pt below the
                // scroll view, the height is 60, and the bottom meets the drag-drop bar.
                _oneTimeBackupItemViewConstraints = new[]
                {
                    //----------------
                    // _oneTimeBackupItemView Constraints
                    //----------------

                   NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 60),
                   NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _scheduledBackupTableScrollView, NSLayoutAttribute.Bottom, 1, 10),
                   NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                   NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                   NSLayoutConstraint.Create(_oneTimeBackupItemView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _dragDropContainerView, NSLayoutAttribute.Top, 1, 0),
                };

                View.AddConstraints(_oneTimeBackupItemViewConstraints);
            }
        }

        void OnBackupTransferStateUpdated(AggregatedBackupTransferState currentState, BackupScreenViewModel backupScreenViewModel)
        {
            // The previous panel, controller and constraints are torn down first, so repeated
            // state updates do not stack panels on top of each other.
            if (_addBackupItemViewConstraints != null)
            {
                View.RemoveConstraints(_addBackupItemViewConstraints);
            }

            _addBackupItemView?.RemoveFromSuperview();
            _addBackupItemViewController?.Dispose();
            _addBackupItemViewController = null;
            _addBackupItemView = null;
            _addBackupItemViewConstraints = null;

            // A panel is built only when the ScheduledBackups flag is absent; with the flag set,
            // the method ends with no panel shown.
            if (!currentState.HasFlag(AggregatedBackupTransferState.ScheduledBackups))
            {
                _addBackupItemViewController = new AddBackupItemViewController(backupScreenViewModel);
                _addBackupItemView = _addBackupItemViewController.View;

                View.AddSubview(_addBackupItemView);

                // The panel is 60 pt high and full width, and its top starts at the header's
                // bottom, the same edge as the table's scroll view, so it covers the top of the
                // table area.
                var constraints = new[]
                {
                   NSLayoutConstraint.Create(_addBackupItemView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 60),
                   NSLayoutConstraint.Create(_addBackupItemView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerContainer, NSLayoutAttribute.Bottom, 1, 0),
                   NSLayoutConstraint.Create(_addBackupItemView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                   NSLayoutConstraint.Create(_addBackupItemView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                };

                _addBackupItemViewConstraints = constraints;

                View.AddConstraints(constraints);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions go first, so no handler adds or removes views while they are being
                // disposed.
                _eventsSubscriptions?.Dispose();
                _scheduledBackupItemsTitle?.Dispose();
                _headerContainer?.Dispose();
                _scheduledBackupItemsTableView?.Dispose();
                _scheduledBackupTableScrollView?.Dispose();
                _oneTimeBackupItemView?.Dispose();
                _dragDropText?.Dispose();
                _dragDropContainerView?.Dispose();
                _addBackupItemViewController?.Dispose();
                _addBackupItemView?.Dispose();
            }

            // The fields are cleared whether or not disposing is true, so later null-conditional
            // calls skip the released views.
            _scheduledBackupItemsTitle = null;
            _headerContainer = null;
            _scheduledBackupItemsTableView = null;
            _scheduledBackupTableScrollView = null;
            _oneTimeBackupItemView = null;
            _dragDropText = null;
            _dragDropContainerView = null;
            _addBackupItemViewController = null;
            _addBackupItemView = null;

            base.Dispose(disposing);
        }
    }
}
