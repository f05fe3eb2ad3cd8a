/*
 * Shows the status popup's notifications in an AppKit table with one column, no header and no
 * selectable rows. The outer view builds a data source over the view model's sorted notification
 * collection. It also builds a delegate that reads rows through that same data source, so both use
 * one collection, and Reload swaps it and redraws. The delegate picks each row's view by the
 * notification's runtime type and its height by its Type value; it logs and returns null or zero
 * when a row or type doesn't fit. Key presses go to the table first, then to the delegate's
 * current This Day cell controller.
 */
using System;
using AppKit;
using Autofac;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Splat;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.StatusPopup.Views;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class NotificationsTableView : NSTableView
    {
        /// <summary>
        /// CoreGetRowView looks up recycled row views under this identifier and gives new row views
        /// the same one.
        /// </summary>
        private const string NotificationsRowViewIdentifier = "NotificationsRowViewIdentifier";
        /// <summary>
        /// Text cells are recycled under the column's identifier, so this name is also the reuse
        /// key for StatusPopupCell views.
        /// </summary>
        private const string NotificationsColumnViewIdentifier = "NotificationsColumnViewIdentifier";

        /// <summary>
        /// Only its Notifications collection is read, once, when the data source is built.
        /// </summary>
        private readonly StatusPopupViewModel _statusPopupViewModel;

        private NotificationsTableViewDataSource _dataSource;
        private NotificationsTableViewDelegate _delegate;

        private NSTableColumn _notificationsTableColumn;

        /// <summary>
        /// Initialize runs inside the constructor, so the data source and delegate exist before
        /// Reload or KeyDown can be called.
        /// </summary>
        public NotificationsTableView(StatusPopupViewModel statusPopupViewModel)
        {
            if (statusPopupViewModel == null) throw new ArgumentNullException(nameof(statusPopupViewModel));

            _statusPopupViewModel = statusPopupViewModel;
            Initialize();
        }

        void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            AllowsColumnResizing = false;
            AllowsColumnReordering = false;
            // The Plain style is set only when IsBigSur returns true; otherwise the table keeps
            // its default style.
            if (UIExtensions.IsBigSur())
            {
                Style = NSTableViewStyle.Plain;
            }
            GridStyleMask = NSTableViewGridStyle.SolidHorizontalLine;
            GridColor = UIExtensions.DividerColor;

            // The data source is created first because the delegate keeps a reference to it and
            // reads its Data on every row request. The fields keep both objects so Reload, KeyDown
            // and Dispose can reach them.
            DataSource = _dataSource = new NotificationsTableViewDataSource(_statusPopupViewModel.Notifications);
            Delegate = _delegate = new NotificationsTableViewDelegate(_dataSource);

            // Zero spacing places rows next to each other, and the horizontal grid lines act as
            // the row dividers.
            IntercellSpacing = CGSize.Empty;

            // The width is copied from the frame at this moment and is not updated anywhere in
            // this class.
            _notificationsTableColumn = new NSTableColumn(NotificationsColumnViewIdentifier)
            {
                Width = Frame.Width,
            };
            AddColumn(_notificationsTableColumn);
        }

        /// <summary>
        /// Throws on null, then replaces the shared collection. ReloadData makes the table ask
        /// again for row count, views and heights, and the delegate sees the new rows through the
        /// same data source.
        /// </summary>
        public void Reload(SortedObservableCollection<INotification> data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            _dataSource.Data = data;
            ReloadData();
        }

        /// <summary>
        /// Returning null removes the header row.
        /// </summary>
        public override NSTableHeaderView HeaderView => null;

        /// <summary>
        /// The base handler runs first; after disposal _delegate is null and nothing is forwarded.
        /// </summary>
        public override void KeyDown(NSEvent theEvent)
        {
            if (theEvent == null) throw new ArgumentNullException(nameof(theEvent));

            base.KeyDown(theEvent);
            _delegate?.PropagateKeyDownEvent(theEvent);
        }

        /// <summary>
        /// Child objects are disposed only when disposing is true, but the fields are cleared on
        /// both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataSource?.Dispose();
                _delegate?.Dispose();
                _notificationsTableColumn?.Dispose();
            }
            _dataSource = null;
            _delegate = null;
            _notificationsTableColumn = null;

            base.Dispose(disposing);
        }

        class NotificationsTableViewDelegate:NSTableViewDelegate
        {
            /// <summary>
            /// Resolved once, when the class is first used, and shared by every delegate instance;
            /// the lambdas in GetViewForItem call them later, on click.
            /// </summary>
            private static readonly ExecuteNotificationIntentCommand ExecuteNotificationIntentCommand = Locator.Current.GetService<ExecuteNotificationIntentCommand>();
            private static readonly DismissNotificationCommand DismissCommand = Locator.Current.GetService<DismissNotificationCommand>();

            /// <summary>
            /// Loaded by name once and shared across rows and delegate instances.
            /// </summary>
            static readonly NSImage _infoIcon = NSImage.ImageNamed("info-blue18");
            static readonly NSImage _warningIcon = NSImage.ImageNamed("icon-statusWindow-infoWarning");
            static readonly NSImage _errorIcon = NSImage.ImageNamed("error-icon18");
            static readonly NSImage _thisDayIcon = NSImage.ImageNamed("this-day18");

            /// <summary>
            /// Holds just one controller: each This Day row request replaces it, so key events
            /// reach only the most recently created This Day cell.
            /// </summary>
            private ThisDayCellViewController _thisDayCellViewController;
            private readonly NotificationsTableViewDataSource _dataSource;

            public void PropagateKeyDownEvent(NSEvent theEvent)
            {
                _thisDayCellViewController?.KeyDown(theEvent);
            }

            public NotificationsTableViewDelegate(NotificationsTableViewDataSource dataSource)
            {
                _dataSource = dataSource;
            }

            public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));

                // Reuses a row view registered under the row identifier, or creates one tagged
                // with it so later calls can reuse it.
                return (tableView.MakeView(NotificationsRowViewIdentifier, this) as NSTableRowView) ?? new NSTableRowView { Identifier = NotificationsRowViewIdentifier };
            }

            [CanBeNull]
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                if (tableColumn == null) throw new ArgumentNullException(nameof(tableColumn));

                try
                {
                    // A row past the collection or an unhandled notification type ends in the
                    // catch below, which logs the row and returns null instead of a view.
                    var item = _dataSource.Data[(int)row];
                    switch (item)
                    {
                        case TextNotification textNotification:
                            // A recycled cell keeps its old content until RefreshView overwrites
                            // it, so every field is set again for each row.
                            var cell = (tableView.MakeView(tableColumn.Identifier, this) as StatusPopupCell) ?? new StatusPopupCell { Identifier = tableColumn.Identifier };
                            // An unknown icon throws ArgumentOutOfRangeException here, which the
                            // catch below turns into a logged null.
                            cell.Icon = ToNotificationImage(textNotification.Icon);
                            // Both branches wire the intent text to execute this notification's
                            // intent; only dismissible notifications also get the dismiss label
                            // and command, the other branch passes null for both.
                            if (textNotification.IsDismissible)
                            {
                                cell.RefreshView(textNotification.MessageText,
                                                null,
                                                null,
                                                textNotification.IntentText,
                                                () => ExecuteNotificationIntentCommand.Execute(textNotification),
                                                Strings.clouddrive_desktop_statuspopup_notification_dismiss,
                                                () => DismissCommand.Execute(textNotification));
                            }
                            else
                            {
                                cell.RefreshView(textNotification.MessageText,
                                                null,
                                                null,
                                                textNotification.IntentText,
                                                () => ExecuteNotificationIntentCommand.Execute(textNotification),
                                                null,
                                                null);
                            }
                            return cell;
                        case ThisDayNotification thisDayNotification:
                            // The previous controller is disposed before it is replaced, so no
                            // more than one stays alive.
                            _thisDayCellViewController?.Dispose();
                            _thisDayCellViewController = new ThisDayCellViewController(thisDayNotification, ExecuteNotificationIntentCommand);
                            return _thisDayCellViewController.View;
                    }

                    // Reached for any other INotification type; the catch below handles it like a
                    // bad row index.
                    throw new ArgumentOutOfRangeException($"Notification type not setup yet: {item.GetType()}");
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
                {
                    App.Logger.Error(ex, $"Failed to GetViewForItem for Notifications Table for row: {row}");
                    return null;
                }
            }

            /// <summary>
            /// Height follows item.Type, not the runtime class: ThisDay rows get 225 points, while
            /// ThisDayText and the quota and update types get 50.
            /// </summary>
            public override nfloat GetRowHeight(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));

                try
                {
                    var item = _dataSource.Data[(int)row];
                    switch (item.Type)
                    {
                        case NotificationType.NearQuota:
                        case NotificationType.OverQuota:
                        case NotificationType.UpdateAvailable:
                        case NotificationType.ThisDayText:
                            return 50f;
                        case NotificationType.ThisDay:
                            return 225f;
                    }

                    // A Type value not listed above is logged and given height 0 by the catch.
                    throw new ArgumentOutOfRangeException($"RowHeight for Notification type not setup yet: {item.Type}");
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
                {
                    App.Logger.Error(ex, $"Failed to GetRowHeight for Notifications Table");
                    return 0;
                }
            }

            public override void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                if (rowView == null) throw new ArgumentNullException(nameof(rowView));

                // Every row except the last gets a 1-point separator across the table width; with
                // RowCount 3, rows 0 and 1 get one and row 2 does not.
                if (row != tableView.RowCount - 1)
                {
                    rowView.DrawSeparator(new CGRect(0, 0, tableView.Frame.Width, 1));
                }
            }

            /// <summary>
            /// No row can be selected; row actions come only through the cell callbacks.
            /// </summary>
            public override bool ShouldSelectRow(NSTableView tableView, nint row)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));

                // Short-circuit selectability
                return false;
            }

            /// <summary>
            /// Column selection is blocked too, so clicks never highlight the single column.
            /// </summary>
            public override bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));
                if (tableColumn == null) throw new ArgumentNullException(nameof(tableColumn));

                // Short-circuit selectability
                return false;
            }

            /// <summary>
            /// Maps each icon value to its preloaded image; any other value throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            NSImage ToNotificationImage(NotificationIcon icon)
            {
                switch (icon)
                {
                    case NotificationIcon.Information:
                        return _infoIcon;
                    case NotificationIcon.Warning:
                        return _warningIcon;
                    case NotificationIcon.Error:
                        return _errorIcon;
                    case NotificationIcon.ThisDay:
                        return _thisDayIcon;
                    default:
                        throw new ArgumentOutOfRangeException($"Unknown NotificationIcon {icon}");
                }
            }

            /// <summary>
            /// Disposes the current This Day controller, then clears the field on both paths.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _thisDayCellViewController?.Dispose();
                }
                _thisDayCellViewController = null;

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Supplies only the row count; row content is built by the delegate from Data.
        /// </summary>
        class NotificationsTableViewDataSource:NSTableViewDataSource
        {
            public NotificationsTableViewDataSource(SortedObservableCollection<INotification> notifications)
            {
                Data = notifications;
            }

            /// <summary>
            /// The setter lets Reload swap collections; a null value leaves the table with zero
            /// rows.
            /// </summary>
            public SortedObservableCollection<INotification> Data { get; set; }

            public override nint GetRowCount(NSTableView tableView)
            {
                if (tableView == null) throw new ArgumentNullException(nameof(tableView));

                // A null collection gives a count of 0 instead of throwing.
                return Data?.Count ?? 0;
            }
        }
    }
}
