/*
 * Builds and runs an AppKit dialog that edits one scheduled backup: the local source folder, the
 * cloud destination, an interval with an optional time of day and weekday, a content filter and a
 * duplicate-avoidance checkbox. The constructor creates the root view and lays out the header,
 * footer and body with Auto Layout constraints. WireEvents then links the controls and the view
 * model in both directions through reactive subscriptions, all held in one CompositeDisposable.
 * Most edits are written into the view model's BackupItem as soon as they happen, but the picked
 * time is copied only on Save. Save and Cancel each publish a ConfigureBackupActionIntent that
 * carries the view model and a close action. A nested date-picker delegate snaps the chosen time
 * to half hours.
 */
using AppKit;
using Amazon.CloudDrive.Resources;
using CoreGraphics;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.PickerViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Foundation;
using NullGuard;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView
{
    /// <summary>
    /// A dialog controller for a scheduled backup. It edits the view model's BackupItem and
    /// publishes a ConfigureBackupActionIntent when the user saves or cancels.
    /// </summary>
    public class BackupConfigurationViewController : NSViewController
    {
        private const float WidthMultiplier = 0.9f;

        /// <summary>
        /// The view model shared by every control. Controls read their starting values from its
        /// BackupItem and write user edits back into it. Dispose also disposes it, so it belongs to
        /// this controller for the controller's lifetime.
        /// </summary>
        private readonly BackupConfigurationViewModel _backupConfigurationViewModel;
        /// <summary>
        /// Supplies the folder selection dialog that ChooseLocalPath opens.
        /// </summary>
        private IDialogService _dialogService;
        /// <summary>
        /// Checks a chosen local folder and returns warning text when that folder may not be used
        /// for a schedule. ChooseLocalPath treats a null or empty result as allowed.
        /// </summary>
        private IAllowedScheduleFolderStrategy _allowedFolderStrategy;
        /// <summary>
        /// Holds the subscriptions made in WireEvents and in ChooseCloudPath. It is created in
        /// WireEvents, so it stays null until Initialize has run, and it is disposed and cleared in
        /// Dispose.
        /// </summary>
        private CompositeDisposable _scope;
        private NSView _headerView;
        private NSBox _headerBox;
        private NSTextField _headerLabel;
        private NSTextField _selectBackupFolderLabel;
        private NSTextField _selectedBackupPathText;
        private NSButton _selectBackupFolderButton;
        private NSTextField _selectDestinationFolderLabel;
        private NSTextField _selectedDestinationPathText;
        private NSButton _selectDestinationFolderButton;
        private NSTextField _selectIntervalLabel;
        private NSPopUpButton _selectIntervalDropDown;
        private NSTextField _selectTimePickerLabel;
        private NSDatePicker _selectIntervalTimePicker;
        private NSTextField _selectDayPickerLabel;
        private NSPopUpButton _selectIntervalDayDropDown;
        private NSTextField _selectContentFilterLabel;
        private NSSegmentedControl _contentFilterSegmentedControl;
        /// <summary>
        /// Its checked state reaches BackupItem.AvoidDuplicates only through the Activated handler
        /// set up in CreateAndAddConfigurationView. It is hidden while the content filter is
        /// Everything.
        /// </summary>
        private NSButton _dedupePhotosVideosCheckbox;
        private NSView _footerView;
        private NSBox _footerBox;
        private NSButton _cancelButton;
        private NSButton _saveButton;

        /// <summary>
        /// All three arguments carry NullGuard argument validation. The root view is created here,
        /// before Initialize, because every Create method adds its subviews and constraints to
        /// View.
        /// </summary>
        public BackupConfigurationViewController(
            [NullGuard(ValidationFlags.Arguments)] BackupConfigurationViewModel backupConfigurationViewModel,
            [NullGuard(ValidationFlags.Arguments)] IDialogService dialogService,
            [NullGuard(ValidationFlags.Arguments)] IAllowedScheduleFolderStrategy allowedFolderStrategy)
        {
            _backupConfigurationViewModel = backupConfigurationViewModel;
            _dialogService = dialogService;
            _allowedFolderStrategy = allowedFolderStrategy;
            // The root view opts out of autoresizing-mask constraints, so its final size comes
            // from the container that hosts it together with the constraint chains that the Create
            // methods add.
            View = new NSView {TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(BackupConfigurationViewController)};

            // This must run after the three fields are assigned. Building the views reads the
            // header text and BackupItem from the view model, and WireEvents subscribes to both.
            Initialize();
        }

        private void Initialize()
        {
            // The views are built before WireEvents because the subscriptions refer to every
            // control and push the view model's starting values into them straight away. In the
            // reverse order those controls would still be null.
            CreateAndAddView();
            WireEvents();
        }

        #region UI Methods

        private void CreateAndAddView()
        {
            // The header and footer are created before the configuration view because its
            // constraints refer to _headerView and _footerView.
            CreateAndAddHeaderView();
            CreateAndAddFooterView();
            // This step runs last because its final constraint ties the top of _footerView to the
            // bottom of the checkbox. That closes the vertical chain from header to footer, which
            // gives the dialog its height.
            CreateAndAddConfigurationView();
        }

        private void CreateAndAddHeaderView()
        {
            // A container for the title and the divider below it. Its height follows from what it
            // holds, because it has no height constraint of its own.
            _headerView = new NSView {TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_headerView)};
            // Drawn as a thin horizontal rule under the title. The Height constraint below fixes
            // it at 1 point, and custom box type lets FillColor and BorderColor take effect.
            _headerBox = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = NSColor.Black,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = nameof(_headerBox)
            };
            // The text starts from BackupConfigurationHeader. Later changes arrive through the
            // header subscription in WireEvents, which has no starting value and so depends on
            // this initial assignment.
            _headerLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = _backupConfigurationViewModel.BackupConfigurationHeader,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(17f),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Center,
                Identifier = nameof(_headerLabel),
            };
            // Long titles are shortened in the middle, so both ends stay visible. The width
            // available to the label is bounded by the two side constraints that keep it at least
            // 30 points from each edge.
            _headerLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _headerView.AddSubview(_headerBox);
            _headerView.AddSubview(_headerLabel);
            View.AddSubview(_headerView);

            // The header spans the full width and sits at the top. Its height is 18 points of top
            // margin plus the label height, plus a 12-point gap, plus the 1-point divider. The
            // divider is inset 30 points on each side.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1f, 0.0f),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1f, 0.0f),
                NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1f, 0.0f),

                NSLayoutConstraint.Create(_headerLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Top, 1f, 18f),
                NSLayoutConstraint.Create(_headerLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterX, 1f, 0.0f),
                NSLayoutConstraint.Create(_headerLabel, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, _headerView, NSLayoutAttribute.Leading, 1f, 30),
                NSLayoutConstraint.Create(_headerLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _headerView, NSLayoutAttribute.Trailing, 1f, -30),

                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerLabel, NSLayoutAttribute.Bottom, 1f, 12f),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1f, 0.0f),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Leading, 1f, 30f),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Trailing, 1f, -30f),
                NSLayoutConstraint.Create(_headerBox, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 1f),
            });
        }

        /// <summary>
        /// Builds the bottom strip, which holds a divider and the Cancel and Save buttons
        /// right-aligned.
        /// </summary>
        private void CreateAndAddFooterView()
        {
            // A container for the divider and the two buttons. Its top edge is fixed later by the
            // body's last constraint.
            _footerView = new NSView {TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_footerView)};
            _footerBox = new NSBox(CGRect.Empty)
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                FillColor = NSColor.Black,
                BorderColor = UIExtensions.DividerColor,
                BorderType = NSBorderType.LineBorder,
                BoxType = NSBoxType.NSBoxCustom,
                Identifier = nameof(_footerBox)
            };
            // A Cancel button. Its click is turned into a Close intent in WireEvents.
            _cancelButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_cancel,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_cancelButton)
            };
            // The Escape key triggers Cancel.
            _cancelButton.KeyEquivalent = "\x1b";
            // Save starts disabled, and only the CombineLatest subscription in WireEvents turns it
            // on once both paths are non-empty. Because the Return key equivalent is ignored while
            // the button is disabled, Return does nothing until then.
            _saveButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_savebuttontitle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Enabled = false,
                Identifier = nameof(_saveButton)
            };
            // The Return key triggers Save, but only while the button is enabled.
            _saveButton.KeyEquivalent = "\r";

            // The divider is added before the buttons, so the buttons are drawn above it in the
            // container.
            _footerView.AddSubview(_footerBox);
            _footerView.AddSubview(_cancelButton);
            _footerView.AddSubview(_saveButton);
            View.AddSubview(_footerView);

            // The footer is pinned to the bottom edge. Save sits 30 points from the right and 23
            // points from the bottom, and Cancel sits 10 points to its left on the same centre
            // line. The divider lies 18 points above Save, runs from a 30-point left inset to
            // Save's trailing edge, and so matches the header divider's insets.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1f, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1f, 0.0f),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1f, 0.0f),

                NSLayoutConstraint.Create(_saveButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Trailing, 1f, -30f),
                NSLayoutConstraint.Create(_saveButton, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Bottom, 1f, -23f),

                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _saveButton, NSLayoutAttribute.Leading, 1f, -10f),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _saveButton, NSLayoutAttribute.CenterY, 1f, 0.0f),

                NSLayoutConstraint.Create(_footerBox, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _saveButton, NSLayoutAttribute.Top, 1f, -18f),
                NSLayoutConstraint.Create(_footerBox, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1f, 0.0f),
                NSLayoutConstraint.Create(_footerBox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Leading, 1f, 30f),
                NSLayoutConstraint.Create(_footerBox, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _saveButton, NSLayoutAttribute.Trailing, 1f, 0.0f),
                NSLayoutConstraint.Create(_footerBox, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 1f),
            });
        }

        /// <summary>
        /// Builds four rows: source folder, destination, interval with its optional time and
        /// weekday controls, and content filter, with the checkbox below. The path fields are 320
        /// points wide and centred. Each row's label ends at the same trailing edge as
        /// _selectBackupFolderLabel, so the labels form one right-aligned column. Rows are spaced
        /// 30 points apart.
        /// </summary>
        private void CreateAndAddConfigurationView()
        {
            // The row caption for the local source folder. Every other row caption aligns its
            // trailing edge to this label.
            _selectBackupFolderLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_backupfolderpathtitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13f),
                TextColor = UIExtensions.NormalFontColor,
                Identifier = nameof(_selectBackupFolderLabel)
            };

            // Read-only display of the chosen local path. Its text and tooltip are set by the Path
            // subscription in WireEvents, not here.
            _selectedBackupPathText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(11f),
                TextColor = UIExtensions.LightFontColor,
                Identifier = nameof(_selectedBackupPathText)
            };
            _selectedBackupPathText.Cell.BackgroundColor = NSColor.White;
            _selectedBackupPathText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // Opens the local folder dialog through ChooseLocalPath. The CanChangeSource
            // subscription may later disable it.
            _selectBackupFolderButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_backupconfiguration_selectbackupfolder_button,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_selectBackupFolderButton)
            };
            _selectBackupFolderButton.Cell.BackgroundColor = NSColor.White;

            View.AddSubview(_selectBackupFolderLabel);
            View.AddSubview(_selectedBackupPathText);
            View.AddSubview(_selectBackupFolderButton);

            // This caption is right-aligned, and its trailing edge is tied to the backup folder
            // caption's trailing edge.
            _selectDestinationFolderLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_backupdestinationtitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13f),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Right,
                Identifier = nameof(_selectDestinationFolderLabel)
            };
            // Read-only display of the cloud destination path. It takes its left edge and width
            // from the local path field above it.
            _selectedDestinationPathText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(11f),
                TextColor = UIExtensions.LightFontColor,
                Identifier = nameof(_selectedDestinationPathText)
            };
            _selectedDestinationPathText.Cell.BackgroundColor = NSColor.White;
            _selectedDestinationPathText.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // Opens the cloud folder picker sheet through ChooseCloudPath. Its leading edge
            // follows the local folder button, so both buttons start at the same x position.
            _selectDestinationFolderButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_backupconfiguration_selectbackupdestination_button,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_selectDestinationFolderButton)
            };
            _selectDestinationFolderButton.Cell.BackgroundColor = NSColor.White;

            View.AddSubview(_selectDestinationFolderLabel);
            View.AddSubview(_selectedDestinationPathText);
            View.AddSubview(_selectDestinationFolderButton);

            // The caption for the interval row.
            _selectIntervalLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_selectintervaltitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13f),
                TextColor = UIExtensions.NormalFontColor,
                Identifier = nameof(_selectIntervalLabel)
            };
            // The items come from GetIntervalOptions. The subscriptions cast IndexOfSelectedItem
            // to IntervalOption and cast the option back to an index, which lines up only while
            // the enum's values run 0, 1, 2 and so on. Enum.GetValues lists them in ascending
            // value order.
            _selectIntervalDropDown = new NSPopUpButton { TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_selectIntervalDropDown) };
            _selectIntervalDropDown.AddItems(GetIntervalOptions().ToArray());

            // The caption for the time picker. It starts hidden, and the interval subscription
            // shows it for the daily and weekly options.
            _selectTimePickerLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_selectinterval_time_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Hidden = true,
                Font = NSFont.SystemFontOfSize(13f),
                TextColor = UIExtensions.NormalFontColor,
                Identifier = nameof(_selectTimePickerLabel)
            };
            // Shows hour and minute only, with a stepper. The date part of the value is carried
            // along but not displayed. It starts hidden until the interval option calls for a
            // time.
            _selectIntervalTimePicker = new NSDatePicker
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                DatePickerStyle = NSDatePickerStyle.TextFieldAndStepper,
                DatePickerMode = NSDatePickerMode.Single,
                DatePickerElements = NSDatePickerElementFlags.HourMinuteDatePickerElementFlag,
                TextColor = UIExtensions.NormalFontColor,
                Font = NSFont.SystemFontOfSize(12),
                DrawsBackground = true,
                Bezeled = false,
                Hidden = true,
                Identifier = nameof(_selectIntervalTimePicker)
            };
            // Routes every proposed value through TimePickerCellDelegate, so typed and stepped
            // times are snapped to the half hour before the picker accepts them.
            _selectIntervalTimePicker.Delegate = new TimePickerCellDelegate();

            // The caption for the weekday drop-down. It starts hidden, and only the weekly option
            // shows it.
            _selectDayPickerLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_selectinterval_dayofweek_title,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Hidden = true,
                Font = NSFont.SystemFontOfSize(13f),
                TextColor = UIExtensions.NormalFontColor,
                Identifier = nameof(_selectDayPickerLabel)
            };
            // Starts hidden. The interval subscription shows it, together with its caption, only
            // for the weekly option.
            _selectIntervalDayDropDown = new NSPopUpButton { TranslatesAutoresizingMaskIntoConstraints = false, Identifier = nameof(_selectIntervalDayDropDown), Hidden = true };
            // The items are the seven DayOfWeek names in value order, with Sunday at index 0. That
            // lets the subscriptions convert between the item index and DayOfWeek with a plain
            // cast.
            _selectIntervalDayDropDown.AddItems(GetIntervalDayOptions());

            View.AddSubview(_selectIntervalLabel);
            View.AddSubview(_selectTimePickerLabel);
            View.AddSubview(_selectDayPickerLabel);
            View.AddSubview(_selectIntervalDropDown);
            View.AddSubview(_selectIntervalTimePicker);
            View.AddSubview(_selectIntervalDayDropDown);

            // The caption for the content filter row.
            _selectContentFilterLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_backupconfiguration_selectcontentfiltertitle,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(13f),
                TextColor = UIExtensions.NormalFontColor,
                Identifier = nameof(_selectContentFilterLabel)
            };
            // Three mutually exclusive segments. Target and Action send clicks to
            // SelectContentFilter through the selector name, which must match the Export attribute
            // on that method.
            _contentFilterSegmentedControl = new NSSegmentedControl
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                SegmentCount = 3,
                TrackingMode = NSSegmentSwitchTracking.SelectOne,
                Target = this,
                Action = new ObjCRuntime.Selector("selectContentFilter"),
                Identifier = nameof(_contentFilterSegmentedControl)

            };
            _contentFilterSegmentedControl.SetLabel(Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_contentimages, 0);
            _contentFilterSegmentedControl.SetLabel(Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_contentimagesandvideos, 1);
            _contentFilterSegmentedControl.SetLabel(Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_contenteverything, 2);
            // The segment index mirrors the mapping in SelectContentFilter: 0 is Photos, 1 is
            // PhotosAndVideo, and any other filter is shown as segment 2.
            _contentFilterSegmentedControl.SelectedSegment = _backupConfigurationViewModel.BackupItem.ContentFilter == ContentFilter.Photos ? 0 :
                _backupConfigurationViewModel.BackupItem.ContentFilter == ContentFilter.PhotosAndVideo ? 1 :
                                                                                                         2;
            // Uses the same hidden-when-Everything rule as SelectContentFilter, so the checkbox
            // appears only for the two photo-based filters.
            _dedupePhotosVideosCheckbox = new NSButton
            {
                Title = Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_dedupeoption,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_dedupePhotosVideosCheckbox),
                Hidden = _backupConfigurationViewModel.BackupItem.ContentFilter == ContentFilter.Everything
            };
            // Makes the button a checkbox, so each click toggles State between On and Off.
            _dedupePhotosVideosCheckbox.SetButtonType(NSButtonType.Switch);
            // Each click copies the new state into BackupItem. The reverse direction runs through
            // the AvoidDuplicates subscription in WireEvents.
            _dedupePhotosVideosCheckbox.Activated += (sender, e) =>
            {
                _backupConfigurationViewModel.BackupItem.AvoidDuplicates = _dedupePhotosVideosCheckbox.State == NSCellStateValue.On;
            };

            View.AddSubview(_dedupePhotosVideosCheckbox);
            View.AddSubview(_selectContentFilterLabel);
            View.AddSubview(_contentFilterSegmentedControl); //Add to Subview so that we can use the Constraints.


            // NOTE: The UI breaks with AutorizingMask constraints on. Setting TranslatesAutoresizingMaskIntoConstraints = false resolves the issue.
            View.AddConstraints(new[]
            {
                /*_selectedBackupPathText*/
                NSLayoutConstraint.Create(_selectedBackupPathText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1f, 30f),
                NSLayoutConstraint.Create(_selectedBackupPathText, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectedBackupPathText, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 320f),
                /*_selectBackupFolderLabel*/
                NSLayoutConstraint.Create(_selectBackupFolderLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.Leading, 1f, -10f),
                NSLayoutConstraint.Create(_selectBackupFolderLabel, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, View, NSLayoutAttribute.Leading, 1f, 30f),
                NSLayoutConstraint.Create(_selectBackupFolderLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.CenterY, 1f, 0.0f),
                /*_selectBackupFolderButton*/
                NSLayoutConstraint.Create(_selectBackupFolderButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.Trailing, 1f, 10f),
                NSLayoutConstraint.Create(_selectBackupFolderButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.CenterY, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectBackupFolderButton, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1f, -30f),
                /*_selectedDestinationPathText*/
                NSLayoutConstraint.Create(_selectedDestinationPathText, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.Bottom, 1f, 30f),
                NSLayoutConstraint.Create(_selectedDestinationPathText, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.Leading, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectedDestinationPathText, NSLayoutAttribute.Width, NSLayoutRelation.Equal, _selectedBackupPathText, NSLayoutAttribute.Width, 1f, 0.0f),
                /*_selectDestinationFolderLabel*/
                NSLayoutConstraint.Create(_selectDestinationFolderLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _selectBackupFolderLabel, NSLayoutAttribute.Trailing, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectDestinationFolderLabel, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, View, NSLayoutAttribute.Leading, 1f, 30f),
                NSLayoutConstraint.Create(_selectDestinationFolderLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectedDestinationPathText, NSLayoutAttribute.CenterY, 1f, 0.0f),
                /*_selectDestinationFolderButton*/
                NSLayoutConstraint.Create(_selectDestinationFolderButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectBackupFolderButton, NSLayoutAttribute.Leading, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectDestinationFolderButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectedDestinationPathText, NSLayoutAttribute.CenterY, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectDestinationFolderButton, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1f, -30f),
                /*_selectIntervalDropDown*/
                NSLayoutConstraint.Create(_selectIntervalDropDown, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _selectedDestinationPathText, NSLayoutAttribute.Bottom, 1f, 30f),
                NSLayoutConstraint.Create(_selectIntervalDropDown, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectedDestinationPathText, NSLayoutAttribute.Leading, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectIntervalDropDown, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 120f),
                /*_selectIntervalLabel*/
                NSLayoutConstraint.Create(_selectIntervalLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.CenterY, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectIntervalLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _selectBackupFolderLabel, NSLayoutAttribute.Trailing, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectIntervalLabel, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, View, NSLayoutAttribute.Leading, 1f, 30f),
                /*_selectTimePickerLabel*/
                NSLayoutConstraint.Create(_selectTimePickerLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.Trailing, 1f, 5f),
                NSLayoutConstraint.Create(_selectTimePickerLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.CenterY, 1f, 0.0f),

                /*_selectIntervalTimePicker*/
                NSLayoutConstraint.Create(_selectIntervalTimePicker, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.CenterY, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectIntervalTimePicker, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectTimePickerLabel, NSLayoutAttribute.Trailing, 1f, 5f),
                NSLayoutConstraint.Create(_selectIntervalTimePicker, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 100f),
                /*_selectDayPickerLabel*/
                NSLayoutConstraint.Create(_selectDayPickerLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectIntervalTimePicker, NSLayoutAttribute.Trailing, 1, 5f),
                NSLayoutConstraint.Create(_selectDayPickerLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.CenterY, 1f, 0.0f),
                /*_selectIntervalDayDropDown*/
                NSLayoutConstraint.Create(_selectIntervalDayDropDown, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _selectIntervalLabel, NSLayoutAttribute.CenterY, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectIntervalDayDropDown, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectDayPickerLabel, NSLayoutAttribute.Trailing, 1f, 5.0f),
                NSLayoutConstraint.Create(_selectIntervalDayDropDown, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1f, 120f),
                NSLayoutConstraint.Create(_selectIntervalDayDropDown, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1f, -30f),

                /*_contentFilterSegmentedControl*/
                NSLayoutConstraint.Create(_contentFilterSegmentedControl, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.Bottom, 1f, 30f),
                NSLayoutConstraint.Create(_contentFilterSegmentedControl, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _selectIntervalDropDown, NSLayoutAttribute.Leading, 1f, 0.0f),
                NSLayoutConstraint.Create(_contentFilterSegmentedControl, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, View, NSLayoutAttribute.Trailing, 1f, -30f),
                /*_selectContentFilterLabel*/
                NSLayoutConstraint.Create(_selectContentFilterLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _contentFilterSegmentedControl, NSLayoutAttribute.CenterY, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectContentFilterLabel, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _selectBackupFolderLabel, NSLayoutAttribute.Trailing, 1f, 0.0f),
                NSLayoutConstraint.Create(_selectContentFilterLabel, NSLayoutAttribute.Leading, NSLayoutRelation.GreaterThanOrEqual, View, NSLayoutAttribute.Leading, 1f, 30f),

                /*_dedupePhotosVideosCheckbox*/
                NSLayoutConstraint.Create(_dedupePhotosVideosCheckbox, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _contentFilterSegmentedControl, NSLayoutAttribute.Bottom, 1f, 30f),
                NSLayoutConstraint.Create(_dedupePhotosVideosCheckbox, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _contentFilterSegmentedControl, NSLayoutAttribute.Leading, 1f, 0.0f),

                /*constraint to make sure Footer always shows*/
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _dedupePhotosVideosCheckbox, NSLayoutAttribute.Bottom, 1f, 30f),
            });
        }

        #endregion UI Methods
        #region Event Handlers

        /// <summary>
        /// Links both directions between the controls and the view model. Control events write into
        /// the view model, and view-model property streams refresh the controls on the main thread.
        /// Streams that use StartWith push the current value at once, so the controls show the
        /// stored settings as soon as wiring finishes.
        /// </summary>
        private void WireEvents()
        {
            // Every subscription created here is added to _scope and disposed together in Dispose.
            _scope = new CompositeDisposable();
            // Cancel publishes Close without reading the time picker. Edits already written into
            // BackupItem, such as the interval, weekday, filter or checkbox, stay there, and
            // whatever receives the intent decides what to do with them.
            _cancelButton.AsObservable()
                         .PublishIntent(() => new ConfigureBackupActionIntent { BackupConfigurationViewModel = _backupConfigurationViewModel, CloseActionType = CloseAction.Close })
                         .WithScope(_scope);
            // Save copies the picker time first and then publishes ApplyAndClose carrying the same
            // view model instance.
            _saveButton.AsObservable()
                        .Do(_ =>
                        {
                            // The picker value is read only when the user saves, so editing the
                            // time and then cancelling never writes to the view model. The read
                            // must happen before PublishIntent so that the intent carries the new
                            // time.
                            var date = (DateTime)_selectIntervalTimePicker.DateValue;
                            // The time is stored in local form because the view-model subscription
                            // reads it back through LocalDateTime. Keeping both sides local keeps
                            // the time shown and the time saved the same.
                            _backupConfigurationViewModel.BackupItem.Interval.Time = date.ToLocalTime();
                        })
                        .PublishIntent(() => new ConfigureBackupActionIntent { BackupConfigurationViewModel = _backupConfigurationViewModel, CloseActionType = CloseAction.ApplyAndClose })
                        .WithScope(_scope);

            // The local folder dialog and the warning check run asynchronously through
            // InBackground, so the button handler returns at once.
            _selectBackupFolderButton.AsObservable()
                                     .Subscribe(_ => ChooseLocalPath().InBackground())
                                     .WithScope(_scope);

            // Opens the cloud picker sheet directly on the button event. ChooseCloudPath is
            // synchronous, and its own subscriptions handle the result later.
            _selectDestinationFolderButton.AsObservable()
                                          .Subscribe(_ => ChooseCloudPath())
                                          .WithScope(_scope);

            // The selected index is cast straight to IntervalOption and stored. Setting Option
            // then fires the Option subscription below, which reselects the same item and shows or
            // hides the time and weekday controls.
            _selectIntervalDropDown.AsObservable()
                                   .ObserveOn(RxApp.MainThreadScheduler)
                                   .Subscribe(_ => { _backupConfigurationViewModel.BackupItem.Interval.Option = (IntervalOption)(int)_selectIntervalDropDown.IndexOfSelectedItem; })
                                   .WithScope(_scope);
            // The selected index becomes the weekday by a plain cast, for example index 0 for
            // Sunday or index 6 for Saturday.
            _selectIntervalDayDropDown.AsObservable()
                                      .ObserveOn(RxApp.MainThreadScheduler)
                                      .Subscribe(_ => { _backupConfigurationViewModel.BackupItem.Interval.Day = (DayOfWeek)(int)_selectIntervalDayDropDown.IndexOfSelectedItem; })
                                      .WithScope(_scope);

            // StartWith delivers the current path at once, so the field is filled as the dialog
            // opens. After that it updates whenever SetLocalPath or any other code changes Path.
            _backupConfigurationViewModel
                .BackupItem
                .ObservableForPropertyValue(x => x.Path)
                .StartWith(_backupConfigurationViewModel.BackupItem.Path)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(localPath =>
                {
                    // The text and the tooltip get the same value, so a path shortened in the
                    // middle can still be read in full by hovering. A null path becomes an empty
                    // string.
                    _selectedBackupPathText.StringValue = _selectedBackupPathText.ToolTip = !string.IsNullOrEmpty(localPath) ? localPath : string.Empty;
                })
                .WithScope(_scope);

            // Mirrors the view model's CloudPath into the destination field. StartWith supplies
            // the current value immediately.
            _backupConfigurationViewModel
                .ObservableForPropertyValue(x => x.CloudPath)
                .StartWith(_backupConfigurationViewModel.CloudPath)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(cloudPath =>
                {
                    // As with the local path, a null or empty CloudPath shows as empty text and an
                    // empty tooltip.
                    _selectedDestinationPathText.StringValue = _selectedDestinationPathText.ToolTip = !string.IsNullOrEmpty(cloudPath) ? cloudPath : string.Empty;
                })
                .WithScope(_scope);

            // Pushes the stored time into the picker through its LocalDateTime. That matches the
            // local-time conversion done on Save, so a saved 09:30 is shown again as 09:30.
            _backupConfigurationViewModel
                .BackupItem
                .ObservableForPropertyValue(x => x.Interval.Time)
                .StartWith(_backupConfigurationViewModel.BackupItem.Interval.Time)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(intervalTime => { _selectIntervalTimePicker.DateValue = (NSDate)intervalTime.LocalDateTime; })
                .WithScope(_scope);

            // Selects the weekday whose index equals the DayOfWeek value. StartWith applies the
            // stored day before the drop-down is shown.
            _backupConfigurationViewModel
                .BackupItem
                .ObservableForPropertyValue(x => x.Interval.Day)
                .StartWith(_backupConfigurationViewModel.BackupItem.Interval.Day)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(intervalDay => { _selectIntervalDayDropDown.SelectItem((int)intervalDay); })
                .WithScope(_scope);

            // Runs once at wiring time through StartWith, and again whenever Option changes,
            // including changes made by the interval drop-down handler. It decides which of the
            // time and weekday controls are visible.
            _backupConfigurationViewModel
                .BackupItem
                .ObservableForPropertyValue(x => x.Interval.Option)
                .StartWith(_backupConfigurationViewModel.BackupItem.Interval.Option)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(interval =>
                {
                    // Keeps the drop-down in step when Option is changed somewhere other than the
                    // drop-down itself.
                    _selectIntervalDropDown.SelectItem((int)interval);
                    // Only the weekly option needs a weekday.
                    var dayChooserHidden = interval != IntervalOption.OneWeek;
                    // Only the daily and weekly options need a time of day. Every other interval
                    // hides both the time label and the time picker.
                    var timeChooserHidden = interval != IntervalOption.OneDay && interval != IntervalOption.OneWeek;
                    // Each caption is hidden or shown together with its control, so no caption is
                    // left without a field. For example, OneDay shows the time controls and hides
                    // the weekday controls, and OneWeek shows both.
                    _selectDayPickerLabel.Hidden = _selectIntervalDayDropDown.Hidden = dayChooserHidden;
                    _selectTimePickerLabel.Hidden = _selectIntervalTimePicker.Hidden = timeChooserHidden;
                })
                .WithScope(_scope);

            // This stream has no starting value, so the folder button keeps its default enabled
            // state until CanChangeSource changes.
            _backupConfigurationViewModel
                .ObservableForPropertyValue(x => x.CanChangeSource)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canChangeSource =>
                {
                    // Disables the folder button when the view model does not allow the source to
                    // change, so ChooseLocalPath cannot be reached from the dialog.
                    _selectBackupFolderButton.Enabled = canChangeSource;
                })
                .WithScope(_scope);

            // This stream has no starting value, so the checkbox starts unchecked whatever
            // AvoidDuplicates holds, until that property changes.
            _backupConfigurationViewModel
              .BackupItem
              .ObservableForPropertyValue(x => x.AvoidDuplicates)
              .ObserveOn(RxApp.MainThreadScheduler)
              .Subscribe(dedupe => { _dedupePhotosVideosCheckbox.State = dedupe ? NSCellStateValue.On : NSCellStateValue.Off; })
              .WithScope(_scope);

            // There is no StartWith here, because the label already received the header text when
            // it was created. This only carries later changes.
            _backupConfigurationViewModel
                .ObservableForPropertyValue(x => x.BackupConfigurationHeader)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(backupConfigurationHeader =>
                {
                    // Long values are truncated in the middle, following the label's line break
                    // mode.
                    _headerLabel.StringValue = backupConfigurationHeader;
                })
                .WithScope(_scope);

            // Save is enabled only once both the local path and the cloud path are non-empty.
            // Neither stream has a starting value, so CombineLatest emits nothing until both
            // properties have changed at least once. Until then the button stays disabled from its
            // construction.
            _backupConfigurationViewModel
                .BackupItem
                .ObservableForPropertyValue(x => x.Path)
                .Select(localPath => !string.IsNullOrEmpty(localPath))
                .CombineLatest(_backupConfigurationViewModel
                                .ObservableForPropertyValue(x => x.CloudPath)
                                .Select(cloudPath => !string.IsNullOrEmpty(cloudPath)),
                                (isLocalPathSet, isCloudPathSet) => isLocalPathSet && isCloudPathSet)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isEnabled =>
                {
                    // DistinctUntilChanged means this runs only when the combined result flips.
                    // For example, setting the local path to another non-empty value while the
                    // cloud path is set causes no extra update.
                    _saveButton.Enabled = isEnabled;
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// The selector name must match the one given as the segmented control's Action, because
        /// AppKit finds this method by that name when a segment is clicked.
        /// </summary>
        [Export("selectContentFilter")]
        public void SelectContentFilter()
        {
            ContentFilter selectedContentFilter;
            // The cast turns the control's native integer index into an int for the switch.
            // Segments 0 to 2 map to Photos, PhotosAndVideo and Everything.
            switch ((int)_contentFilterSegmentedControl.SelectedSegment)
            {
                case 0:
                    selectedContentFilter = ContentFilter.Photos;
                    break;
                case 1:
                    selectedContentFilter = ContentFilter.PhotosAndVideo;
                    break;
                case 2:
                    selectedContentFilter = ContentFilter.Everything;
                    break;
                // An unexpected segment index falls back to Everything, the same value as segment
                // 2.
                default:
                    selectedContentFilter = ContentFilter.Everything;
                    break;
            }

            // The filter is written into BackupItem at once, so a later Cancel does not undo it
            // here.
            _backupConfigurationViewModel.BackupItem.ContentFilter = selectedContentFilter;
            // This keeps the checkbox visibility in step with the filter set just above. The same
            // rule is used when the dialog is built.
            _dedupePhotosVideosCheckbox.Hidden = _backupConfigurationViewModel.BackupItem.ContentFilter == ContentFilter.Everything;
        }
        #endregion Event Handlers

        /// <summary>
        /// Called through InBackground from the folder button. It shows the folder chooser starting
        /// at the current path, checks the choice with the folder strategy, then either shows a
        /// warning or stores the path. At most one path is stored for each call.
        /// </summary>
        private async Task ChooseLocalPath()
        {
            // A null choice means the user dismissed the dialog, and the current path is then left
            // unchanged.
            var choice = _dialogService.ShowFolderSelectionDialog(Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title, _backupConfigurationViewModel.BackupItem?.Path);
            // No warning check or view-model change happens when the dialog is dismissed.
            if (choice == null)
            {
                return;
            }

            // Only the first selected folder is used.
            var filePath = choice.First();
            // Any non-empty text here rejects the folder. A null or empty result lets it through.
            var warningMessage = _allowedFolderStrategy.GetScheduleFolderWarning(filePath);

            // The service is taken from the Splat locator on each call. It hosts the modal warning
            // dialog.
            var parent = Locator.Current.GetService<IBackupConfigurationWindowService>();
            // A folder that produces a warning is rejected. The warning is shown and the path is
            // not set, so Save stays disabled if no path was set before.
            if (!string.IsNullOrEmpty(warningMessage))
            {
                // The warning is awaited, so the task completes only after the modal call returns.
                // The stored path is not touched in this branch.
                await parent.ShowModalDialog(cs => cs.ShowWarning(Strings.clouddrive_desktop_schedules_restrictedfolder_warningheader, warningMessage));
            }
            else
            {
                // The path is stored through the view model instead of being set on BackupItem
                // directly. The Path subscription then refreshes the field, and the Save-enable
                // stream sees the change.
                _backupConfigurationViewModel.SetLocalPath(filePath);
            }
        }

        /// <summary>
        /// Shows the cloud folder picker as a sheet on this dialog's window. It returns right after
        /// starting the sheet, and the picker's result arrives later through the two subscriptions
        /// added here.
        /// </summary>
        private void ChooseCloudPath()
        {
            // The picker works on the view model's own CloudDrivePickerViewModel, so the node
            // chosen there can be read back through SelectedNodeId when the primary button is
            // clicked.
            var viewController = new FolderPickerViewController(_backupConfigurationViewModel.CloudDrivePickerViewModel)
            {
                PickerTitle = Strings.clouddrive_desktop_clouddrivepicker_selectlocationmessage,
                PrimaryActionButtonText = Strings.clouddrive_desktop_clouddrivepicker_selectbutton,
                CanCreateNewFolders = true
            };
            // A titled, closable window hosting the picker view. With
            // PreventsApplicationTerminationWhenModal set to false, an open sheet does not stop
            // the application from quitting.
            var cloudPickerSheet = new NSWindow
            {
                ContentView = viewController.View,
                StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                PreventsApplicationTerminationWhenModal = false
            };
            // The sheet uses the view's left, top and right frame values with a fixed height of
            // 600 points.
            cloudPickerSheet.SetFrame(new CGRect(this.View.Frame.Left, View.Frame.Top, View.Frame.Right, 600), true);
            // Needs View.Window to be set, so the dialog must already be on screen. The empty
            // completion handler means the sheet closes only through the Close calls below.
            View.Window.BeginSheet(cloudPickerSheet, _ => { });
            // Both subscriptions are added to _scope, so they are disposed with the controller
            // rather than with the sheet. Opening the picker again adds another pair of
            // subscriptions.
            viewController.PrimaryButtonClicked.Subscribe(_ =>
            {
                // SelectedNodeId may be null when the picker view model is absent, and the null is
                // passed to SetDestination.
                _backupConfigurationViewModel.SetDestination(_backupConfigurationViewModel.CloudDrivePickerViewModel?.SelectedNodeId);
                // Closing the sheet returns focus to the dialog. The destination has already been
                // passed to SetDestination just before.
                cloudPickerSheet.Close();
            }).WithScope(_scope);
            viewController.CancelClicked.Subscribe(_ =>
            {
                // Cancel closes the sheet without calling SetDestination, so the earlier
                // destination stays in place.
                cloudPickerSheet.Close();
            }).WithScope(_scope);
        }

        /// <summary>
        /// Returns the DayOfWeek names in value order, Sunday through Saturday, which sets the
        /// weekday drop-down's indexes.
        /// </summary>
        private string[] GetIntervalDayOptions()
        {
            return Enum.GetNames(typeof(DayOfWeek));
        }

        /// <summary>
        /// Builds one localized label for each IntervalOption value, in the order Enum.GetValues
        /// gives. The interval drop-down's item indexes follow that order.
        /// </summary>
        private List<string> GetIntervalOptions()
        {
            var options = new List<string>();
            foreach (IntervalOption option in Enum.GetValues(typeof(IntervalOption)))
            {
                // ToLocalizedName supplies the text shown for each option. Only the index, not
                // this text, is used to read the choice back.
                options.Add(option.ToLocalizedName());
            }
            return options;
        }

        /// <summary>
        /// The view model is disposed here too, so this controller owns it and it must not be
        /// reused after the controller is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Native views and the view model are released only on the managed path. When
            // disposing is false, only the fields are cleared further down.
            if (disposing)
            {
                // The header's children are removed before the container and its children are
                // disposed.
                _headerView?.RemoveAllSubviews();
                _headerView?.Dispose();
                _headerBox?.Dispose();
                _headerLabel?.Dispose();
                _selectBackupFolderLabel?.Dispose();
                _selectedBackupPathText?.Dispose();
                _selectBackupFolderButton?.Dispose();
                _selectDestinationFolderLabel?.Dispose();
                _selectedDestinationPathText?.Dispose();
                _selectDestinationFolderButton?.Dispose();
                _selectIntervalLabel?.Dispose();
                _selectIntervalDropDown?.Dispose();
                _selectTimePickerLabel?.Dispose();
                _selectIntervalTimePicker?.Dispose();
                _selectDayPickerLabel?.Dispose();
                _selectIntervalDayDropDown?.Dispose();
                _selectContentFilterLabel?.Dispose();
                _contentFilterSegmentedControl?.Dispose();
                // The footer is handled the same way as the header: its children are removed
                // first, then the container and its controls are disposed.
                _footerView?.RemoveAllSubviews();
                _footerView?.Dispose();
                _footerBox?.Dispose();
                _cancelButton?.Dispose();
                _saveButton?.Dispose();
                // The view model is disposed together with the controller, so a BackupItem or an
                // intent that still refers to it must not be used after this point.
                _backupConfigurationViewModel?.Dispose();
                // _scope is disposed after the controls, so subscriptions may still fire while the
                // controls are being disposed.
                _scope?.Dispose();
            }
            // The fields are cleared even when disposing is false, so later calls see null and
            // skip the disposal above.
            _saveButton = null;
            _cancelButton = null;
            _footerView = null;
            _footerBox = null;
            _selectContentFilterLabel = null;
            _contentFilterSegmentedControl = null;
            _selectTimePickerLabel = null;
            _selectDayPickerLabel = null;
            _selectIntervalDropDown = null;
            _selectIntervalTimePicker = null;
            _selectIntervalDayDropDown = null;
            _selectIntervalLabel = null;
            _selectDestinationFolderButton = null;
            _selectedDestinationPathText = null;
            _selectDestinationFolderLabel = null;
            _selectBackupFolderButton = null;
            _selectedBackupPathText = null;
            _selectBackupFolderLabel = null;
            _headerView = null;
            _headerBox = null;
            _headerLabel = null;
            _scope = null;
            // Base disposal runs last, after every field has been released and cleared.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Restricts the time picker to half-hour values by rewriting every proposed date in place
        /// before the picker accepts it.
        /// </summary>
        private class TimePickerCellDelegate : NSDatePickerCellDelegate
        {
            /// <summary>
            /// StepSize must divide 60 evenly, or the modulo snapping would produce minutes that do
            /// not repeat in the same pattern every hour.
            /// </summary>
            private const int StepSize = 30;
            /// <summary>
            /// The number of minutes subtracted when the hour field is judged to have just changed.
            /// </summary>
            private const int OneHour = 60;
            /// <summary>
            /// AppKit calls this before the picker accepts a new value. Assigning proposedDateValue
            /// through the ref parameter replaces what the picker will store. Only whole-minute
            /// differences are considered, and proposedTimeInterval is not used.
            /// </summary>
            public override void ValidateProposedDateValue([NullGuard(ValidationFlags.Arguments)] NSDatePickerCell aDatePickerCell, [NullGuard(ValidationFlags.Arguments)] ref NSDate proposedDateValue, double proposedTimeInterval)
            {
                // Both values are converted to DateTime so their Minute fields can be compared
                // directly. Only the minute part takes part in the snapping rule.
                var currentDateTime = (DateTime)aDatePickerCell.DateValue;
                // More traced cases: with a current value of 10:30 and a proposed 10:31, the
                // minute moved up, so 10:31 minus 1 plus 30 gives 11:00. With 10:30 to 11:30, the
                // current minute is not zero and the minutes match, so 11:30 is kept. With 10:00
                // to 11:00, the minutes do not differ, so 11:00 is kept.
                var proposedDateTime = (DateTime)proposedDateValue;

                // A jump of more than one minute away from minute zero counts as the hour field
                // having rolled over, not the minute stepper. Only that case gets the one-hour
                // correction.
                var justChangedHour = currentDateTime.Minute == 0 && proposedDateTime.Minute - currentDateTime.Minute > 1;
                // An upward minute move is rounded to the next step, so stepping up from :00 lands
                // on :30 and not on :01.
                var movedMinuteUp = !justChangedHour && proposedDateTime.Minute > currentDateTime.Minute;

                // Snaps the minute down to a multiple of StepSize, then adds a step on an upward
                // move or removes an hour after an hour change. With a current value of 10:00 and
                // a proposed 10:59, the hour was just stepped, so 10:59 minus 29 minutes minus 60
                // minutes gives 09:30. With a current value of 10:00 and a proposed 10:01, the
                // minute moved up, so 10:01 minus 1 plus 30 gives 10:30. With a current value of
                // 10:30 and a proposed 10:29, 10:29 minus 29 gives 10:00.
                proposedDateValue = (NSDate)proposedDateTime.AddMinutes(-proposedDateTime.Minute % StepSize + (movedMinuteUp ? StepSize : 0) - (justChangedHour ? OneHour : 0));
            }
        }
    }
}
