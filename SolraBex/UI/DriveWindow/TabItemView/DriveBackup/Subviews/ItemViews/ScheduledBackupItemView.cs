/*
 * Shows one scheduled backup in the backup list. It adds pause and resume icon buttons to the left
 * of the overflow menu button, and a small upload-progress label in the info stack. It subscribes
 * to the item's transfer state, stats, error, path, worker state and status view model, and keeps
 * the label text and the enabled and hidden flags of the buttons and menu items in sync with them.
 * It also builds the overflow menu, whose items publish intents through the located event service.
 * The subscription handlers write to menu items that CreateMenu creates, so those items must exist
 * before the handlers receive values.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using ReactiveUI;
using Splat;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    public class ScheduledBackupItemView : BackupItemView
    {
        private NSMenu _menu;
        private NSTextField _itemUploadProgress;
        private DriveButton _pauseButton;
        private DriveButton _resumeButton;
        private NSMenuItem _scanAndUploadNowItem;
        private NSMenuItem _pauseItem;
        private NSMenuItem _resumeItem;
        private NSMenuItem _retryFailedItem;
        private NSMenuItem _revealInFinder;

        /// <summary>
        /// Creates the two buttons, then calls the base, then adds the progress label to
        /// BackupItemInfoView, which the base is expected to have set up by then.
        /// </summary>
        protected override void InternalAddSubviews()
        {
            _pauseButton = DriveButton.ImageButton(Images.Assets[ImageType.PauseGray24], new CoreGraphics.CGSize(16, 16));
            _pauseButton.DisabledBackgroundColor = NSColor.Clear;
            // A disabled button keeps 60% opacity on a clear background instead of vanishing.
            _pauseButton.DisabledAlphaValue = Convert.ToSingle(0.6);

            _resumeButton = DriveButton.ImageButton(Images.Assets[ImageType.ResumeGray24], new CoreGraphics.CGSize(16, 16));
            _resumeButton.DisabledAlphaValue = Convert.ToSingle(0.6);
            _resumeButton.DisabledBackgroundColor = NSColor.Clear;

            AddSubview(_pauseButton);
            AddSubview(_resumeButton);

            base.InternalAddSubviews();
            _itemUploadProgress = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_itemUploadProgress),
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                WantsLayer = true,
                Alignment = NSTextAlignment.Left,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.PrimaryTextColor,
                Font = NSFont.SystemFontOfSize(10)
            };

            // A priority of 1 is the lowest AppKit accepts, so this label gives up width first and
            // is truncated in the middle when the row is narrow.
            _itemUploadProgress.SetContentCompressionResistancePriority(1.0f, NSLayoutConstraintOrientation.Horizontal);
            BackupItemInfoView.AddView(_itemUploadProgress, NSStackViewGravity.Center);
        }

        /// <summary>
        /// The base constraints go first because OverflowMenuButton is the anchor here.
        /// </summary>
        protected override void InternalAddConstraints()
        {
            base.InternalAddConstraints();
            // Both buttons are 16x16, centred vertically, and sit 10 points left of the overflow
            // menu button. They share one position, and the PauseButtonVisible subscription hides
            // one of them at any time.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16),
                NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16),
                NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1.0f, 0f),
                NSLayoutConstraint.Create(_pauseButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, OverflowMenuButton, NSLayoutAttribute.Leading, 1.0f, -10),
                NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16),
                NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 16),
                NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1.0f, 0f),
                NSLayoutConstraint.Create(_resumeButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, OverflowMenuButton, NSLayoutAttribute.Leading, 1.0f, -10)
            });
        }

        /// <summary>
        /// Wiring happens in stages. Non-scheduled items get only the base wiring. A
        /// ScheduledBackupItem whose state is not IScheduledBackupTransferState gets only the
        /// percentage label. Only a full scheduled state gets the rest. Every subscription is tied
        /// to Scope and marshals to the main thread before touching AppKit objects.
        /// </summary>
        protected override void InternalWireEvents(IBackupItem backupItem, IGlobalBackupTransferState globalBackupTransferState)
        {
            base.InternalWireEvents(backupItem, globalBackupTransferState);
            if (backupItem is not ScheduledBackupItem scheduleBackupItem)
                return;

            // Each percentage value is formatted into the localized "uploaded" string. For
            // example, 42 fills the format's placeholder with 42.
            scheduleBackupItem.State.ObservableForPropertyValue(x => x.PercentageCompleted)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(percentageCompleted => _itemUploadProgress.StringValue = string.Format(Strings.clouddrive_desktop_percentuploadedformat, percentageCompleted))
                .WithScope(Scope);

            if (scheduleBackupItem.State is not IScheduledBackupTransferState scheduledBackupTransferState)
                return;

            _pauseButton.AsObservable()
                .PublishIntent(() => new PauseBackupItemIntent(backupItem))
                .WithScope(Scope);

            _resumeButton.AsObservable()
                .PublishIntent(() => new ResumeBackupItemIntent(backupItem))
                .WithScope(Scope);

            // Retry is enabled only while at least one upload has failed. A FailedCount of 0 greys
            // it out.
            scheduledBackupTransferState.Stats.ObservableForPropertyValue(x => x.FailedCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(failedCount => _retryFailedItem.Enabled = failedCount > 0)
                .WithScope(Scope);

            // A non-retriable error dims the whole row to half opacity and disables pause and
            // resume on both the buttons and the menu. A retriable error restores them.
            scheduledBackupTransferState.ObservableForPropertyValue(x => x.Error)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(scheduleError =>
                {
                    if (!scheduleError.IsRetriable())
                    {
                        AlphaValue = 0.5f;
                        _resumeButton.Enabled = _pauseButton.Enabled = false;
                        _pauseItem.Enabled = _resumeItem.Enabled = false;
                    }
                    else
                    {
                        AlphaValue = 1f;
                        _resumeButton.Enabled = _pauseButton.Enabled = true;
                        _pauseItem.Enabled = _resumeItem.Enabled = true;
                    }

                    // Reveal is disabled only for LocalFolderNotFound, since there is no folder to
                    // show. It is set separately from the retriable check.
                    _revealInFinder.Enabled = scheduleError != ScheduleError.LocalFolderNotFound;
                })
                .WithScope(Scope);

            // Empty or null paths are filtered out, so the name tooltip keeps the last non-empty
            // path.
            scheduleBackupItem.ObservableForPropertyValue(x => x.Path)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(x => !string.IsNullOrEmpty(x))
                .Subscribe(path => NameView.ToolTip = path)
                .WithScope(Scope);

            // The GlobalState handler also writes _pauseButton.Enabled, as the error handler does,
            // so the value from whichever fires last stands.
            backupItem.StatusViewModel.WorkersStateMachine.ObservableForPropertyValue(wsm => wsm.GlobalState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(globalState =>
                {
                    // The resume item, pause button and pause item all take one value. For
                    // example, a GlobalState that includes the Running flag enables all three, and
                    // any state without it disables them.
                    var enable = _resumeItem.Enabled = globalState.HasFlag(AggregatedWorkerState.Running);
                    _pauseButton.Enabled = _pauseItem.Enabled = enable;
                })
                .WithScope(Scope);

            backupItem.StatusViewModel.ObservableForPropertyValue(x => x.ScanAndUploadNowItemEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(enabled => _scanAndUploadNowItem.Enabled = enabled)
                .WithScope(Scope);

            backupItem.StatusViewModel.ObservableForPropertyValue(x => x.PauseButtonVisible)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(visible =>
                {
                    // Each button is hidden together with its menu item. Pause and resume are
                    // always opposite, so exactly one pair shows.
                    _pauseButton.Hidden = _pauseItem.Hidden = !visible;
                    _resumeButton.Hidden = _resumeItem.Hidden = visible;
                })
                .WithScope(Scope);
        }

        /// <summary>
        /// Rebuilds the overflow menu for the given item. Each item's handler publishes an intent,
        /// and the item fields are kept so that the subscriptions can toggle them later.
        /// </summary>
        protected override void CreateMenu(IBackupItem backupItem)
        {
            // The old menu is cleared and disposed before a new one replaces it.
            Menu?.RemoveAllItems();
            Menu?.Dispose();

            _menu = new NSMenu();
            var eventService = Locator.Current.GetService<IEventService>();
            // Without an event service, or for a non-scheduled item or state, the method returns
            // before Menu is assigned.
            if (eventService == null)
                return;

            if (backupItem is not ScheduledBackupItem scheduledBackupItem)
                return;

            if (scheduledBackupItem.State is not IScheduledBackupTransferState scheduledBackupTransferState)
                return;

            var editItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_editbutton, (sender, e) =>
            {
                // Opens configuration in edit mode. The source folder is locked, and only the
                // destination may change.
                eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                {
                    BackupConfigurationMode = BackupConfigurationMode.Edit,
                    BackupItem = scheduledBackupItem,
                    CanChangeSource = false,
                    CanChangeDestination = true
                }));
            });

            _scanAndUploadNowItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_scannowbutton, (sender, e) =>
            {
                eventService.Publish(new ScanAndUploadNowScheduleIntent(scheduledBackupItem));
            });

            _pauseItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_pauseschedule, (sender, e) =>
            {
                eventService.Publish(new PauseBackupItemIntent(scheduledBackupItem));
            });

            _resumeItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_resumeschedule, (sender, e) =>
            {
                eventService.Publish(new ResumeBackupItemIntent(scheduledBackupItem));
            });

            var openDetailsItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button, (sender, e) =>
            {
                // View details reuses the row's click action, if one is set.
                ClickAction?.Invoke();
            });

            _revealInFinder = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_revealinfinder, (sender, e) =>
            {
                // BusinessMetrics.OverflowMenuClick is passed along with the path to tag where the
                // request came from.
                eventService.Publish(new ShowFolderIntent(scheduledBackupItem.Path, BusinessMetrics.OverflowMenuClick));
            });

            _retryFailedItem = new NSMenuItem(Strings.clouddrive_desktop_login_ui_retry_button, (sender, e) =>
            {
                // Retry is keyed by the item's ScheduleId, not by the item object.
                eventService.Publish(new RetryErroredUploadsIntent(backupItem.ScheduleId));
            });

            var removeItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_removebutton, (sender, e) =>
            {
                eventService.Publish(new RemoveBackupItemIntent(scheduledBackupItem));
            });

            // AppKit's automatic validation is turned off, so the Enabled values set by the
            // subscriptions decide which items can be used.
            _menu.AutoEnablesItems = false;
            _menu.AddItem(editItem);
            _menu.AddItem(_scanAndUploadNowItem);
            _menu.AddItem(_pauseItem);
            _menu.AddItem(_resumeItem);
            _menu.AddItem(NSMenuItem.SeparatorItem);
            _menu.AddItem(openDetailsItem);
            _menu.AddItem(_revealInFinder);
            _menu.AddItem(_retryFailedItem);
            _menu.AddItem(NSMenuItem.SeparatorItem);
            _menu.AddItem(removeItem);
            Menu = _menu;
        }


        /// <summary>
        /// The base's summary tooltip is placed on the progress label in this view.
        /// </summary>
        protected override void RefreshSummaryToolTip(string toolTip)
        {
            _itemUploadProgress.ToolTip = toolTip;
        }

        /// <summary>
        /// Left empty on purpose. Worker-state changes here are handled by the GlobalState
        /// subscription in InternalWireEvents.
        /// </summary>
        protected override void OnWorkerStateChanged(AggregatedWorkerState workerState, IBackupTransferState backupTransferState)
        {
        }

        /// <summary>
        /// Native views and menu items are disposed only on the disposing path. The references are
        /// nulled on both paths before the base disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _menu?.RemoveAllItems();
                _menu?.Dispose();
                _scanAndUploadNowItem?.Dispose();
                _pauseItem?.Dispose();
                _resumeItem?.Dispose();
                _itemUploadProgress?.Dispose();
                _pauseButton?.Dispose();
                _resumeButton?.Dispose();
            }

            _menu = null;
            _itemUploadProgress = null;
            _pauseButton = null;
            _resumeButton = null;
            _scanAndUploadNowItem = null;
            _pauseItem = null;
            _resumeItem = null;
            base.Dispose(disposing);
        }
    }
}
