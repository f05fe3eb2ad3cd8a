/*
 * Builds the Sync tab of the preferences window as a tab view item whose view holds enable and
 * disable sync buttons, a separator, a selective sync heading with its button, and a checkbox for
 * excluding new cloud folders. Both constructors run Initialize, which creates and adds the
 * controls and then constrains them. The buttons are exposed for callers to wire up. The checkbox
 * is exposed both as a boolean property mapped to its cell state and as an observable. Dispose
 * releases the buttons, the checkbox and a composite disposable.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public class SyncPreferencesTabView : NSTabViewItem
    {
        NSButton _enableSyncButton;
        NSButton _disableSyncButton;
        NSBox _divider;
        NSTextField _selectiveSyncLabel;
        NSButton _selectiveSyncButton;
        CloudDriveButton _excludeNewCloudFoldersCheck;
        /// <summary>
        /// Created in CreateAndAddViews and disposed together with the controls in Dispose.
        /// </summary>
        private CompositeDisposable _scope;

        public NSButton SelectiveSyncButton => _selectiveSyncButton;

        public NSButton EnableSyncButton => _enableSyncButton;

        public NSButton DisableSyncButton => _disableSyncButton;

        public CloudDriveButton ExcludeNewCloudFoldersCheck => _excludeNewCloudFoldersCheck;

        /// <summary>
        /// The property is expression-bodied, so each read calls AsObservable on the checkbox again
        /// rather than returning a cached observable. It must be read after Initialize has set the
        /// checkbox field.
        /// </summary>
        public IObservable<Unit> ExcludeNewCloudFoldersObservable => _excludeNewCloudFoldersCheck.AsObservable();

        public SyncPreferencesTabView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public SyncPreferencesTabView()
        {
            Initialize();
        }

        /// <summary>
        /// Views come before constraints because the constraints reference these fields and require
        /// the controls to already be subviews of View.
        /// </summary>
        void Initialize()
        {
            CreateAndAddViews();
            CreateConstraints();
        }

        private void CreateAndAddViews()
        {
            _scope = new CompositeDisposable();

            // The enable and disable buttons get identical styling. Below, they also get the same
            // top and leading offsets, so both occupy the same spot at the tab's top left.
            _enableSyncButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_enablesync,
                Font = NSFont.SystemFontOfSize(12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
            };
            _disableSyncButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_disablesync,
                Font = NSFont.SystemFontOfSize(12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
            };
            // A separator box. The constraints fix its height at 1 point and stretch it across the
            // view with 21 point insets on each side.
            _divider = new NSBox
            {
                BoxType = NSBoxType.NSBoxSeparator,
                TitlePosition = NSTitlePosition.NoTitle,
                BorderType = NSBorderType.BezelBorder,
                TranslatesAutoresizingMaskIntoConstraints = false,
            };
            _selectiveSyncLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_selective_sync_title,
                Font = NSFont.BoldSystemFontOfSize(13),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Left,
            };
            // Setting MomentaryPushIn below makes this a push button that highlights while pressed
            // and keeps no on/off state.
            _selectiveSyncButton = new NSButton()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_selective_sync_button_text,
                Font = NSFont.SystemFontOfSize(12),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center,
            };
            _selectiveSyncButton.SetButtonType(NSButtonType.MomentaryPushIn);
            // The title is an attributed string so it can carry a 13 point system font, the
            // non-title text colour and tail truncation. Truncation applies when the width
            // constraint leaves too little room for the localized text.
            _excludeNewCloudFoldersCheck = new CloudDriveButton
            {
                AttributedTitle =
                    new NSMutableAttributedString(Strings
                            .clouddrive_desktop_preferences_exclude_syncing_new_cloud_folders)
                        .AddAttributes(new NSStringAttributes().Font(NSFont.SystemFontOfSize(13))
                            .ForegroundColor(UIExtensions.NormalNonTitleTextColor)
                            .ParagraphStyle(new NSMutableParagraphStyle()
                            {
                                LineBreakMode = NSLineBreakMode.TruncatingTail,
                            }))
            };
            // Switch turns the button into a checkbox, which gives ExcludeNewCloudFolders an
            // on/off State to read and write.
            _excludeNewCloudFoldersCheck.SetButtonType(NSButtonType.Switch);

            // Label is the text shown on this tab. The controls go into the item's View, which the
            // constraints below also use as their reference edge.
            Label = Strings.clouddrive_desktop_preferences_sync_title;
            View.AddSubview(_enableSyncButton);
            View.AddSubview(_disableSyncButton);
            View.AddSubview(_divider);
            View.AddSubview(_selectiveSyncLabel);
            View.AddSubview(_selectiveSyncButton);
            View.AddSubview(_excludeNewCloudFoldersCheck);
        }

        /// <summary>
        /// Stacks the controls top to bottom with 21 point margins. The enable and disable buttons
        /// sit at 21,21. The divider is 21 below them, inset 21 on each side and 1 point high. The
        /// heading is 21 below the divider. The selective sync button is 10 below the heading and
        /// left-aligned with it. The checkbox is 15 below that button, also left-aligned, and its
        /// trailing edge may not pass 21 points from the right.
        /// </summary>
        private void CreateConstraints()
        {
            View.AddConstraints(
                // enable/disable sync buttons
                NSLayoutConstraint.Create(_enableSyncButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Top, 1, 21),
                NSLayoutConstraint.Create(_enableSyncButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _enableSyncButton, NSLayoutAttribute.Bottom, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Trailing, 1, -21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 1),
                NSLayoutConstraint.Create(_disableSyncButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Top, 1, 21),
                NSLayoutConstraint.Create(_disableSyncButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _disableSyncButton, NSLayoutAttribute.Bottom, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Trailing, 1, -21),
                NSLayoutConstraint.Create(_divider, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute, 1, 1),

                // selective sync
                NSLayoutConstraint.Create(_selectiveSyncLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _divider, NSLayoutAttribute.Bottom, 1, 21),
                NSLayoutConstraint.Create(_selectiveSyncLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading, 1, 21),
                
                // selective sync button
                NSLayoutConstraint.Create(_selectiveSyncButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _selectiveSyncLabel, NSLayoutAttribute.Bottom, 1, 10),
                NSLayoutConstraint.Create(_selectiveSyncButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _selectiveSyncLabel, NSLayoutAttribute.Leading, 1, 0),

                // exclude new cloud folders check
                NSLayoutConstraint.Create(_excludeNewCloudFoldersCheck, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    _selectiveSyncButton, NSLayoutAttribute.Bottom, 1, 15),
                NSLayoutConstraint.Create(_excludeNewCloudFoldersCheck, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    _selectiveSyncButton, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_excludeNewCloudFoldersCheck, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual,
                        View, NSLayoutAttribute.Trailing, 1, -21)
            );
        }

        /// <summary>
        /// Reads true only when the checkbox is On, so Off and a mixed state both read as false.
        /// Setting the property writes On or Off through BooleanToState.
        /// </summary>
        public bool ExcludeNewCloudFolders
        {
            get => _excludeNewCloudFoldersCheck.State == NSCellStateValue.On;
            set { this._excludeNewCloudFoldersCheck.State = this.BooleanToState(value); }
        }

        /// <summary>
        /// false maps to Off and true maps to On, so Mixed is never produced here.
        /// </summary>
        private NSCellStateValue BooleanToState(bool value)
        {
            return value == false ? NSCellStateValue.Off : NSCellStateValue.On;
        }
		
		/// <summary>
		/// Disposes the four buttons and the composite disposable, then the base item. Each field
		/// is used without a null check, so Initialize must have run first.
		/// </summary>
		public void Dispose()
		{
			this._enableSyncButton.Dispose();
            this._disableSyncButton.Dispose();
            this._selectiveSyncButton.Dispose();
            this._excludeNewCloudFoldersCheck.Dispose();
            this._scope.Dispose();
			base.Dispose();
		}
    }
}
