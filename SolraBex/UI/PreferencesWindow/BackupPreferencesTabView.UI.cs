/*
 * Builds the Backup tab of the preferences window: a bold heading and a reset button placed 21
 * points in from the tab's top-left corner, with the button 10 points below the heading. Both
 * constructors run the same setup. That setup creates the views before adding the constraints that
 * refer to them. The button's clicks are exposed as an observable for a caller to subscribe to.
 */
using System;
using System.Reactive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using AppKit;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    public class BackupPreferencesTabView : NSTabViewItem
    {
        #region Fields

        private NSTextField _resetBackupLabel;
        private NSButton _resetBackupButton;
        #endregion

        #region Properties

        /// <summary>
        /// Each read calls AsObservable on the button, so the button must already exist; either
        /// constructor has created it by the time this can be read.
        /// </summary>
        public IObservable<Unit> ResetBackup => _resetBackupButton.AsObservable();
        #endregion

        #region Constructors

        /// <summary>
        /// Used when the instance is created from an existing native handle; it still builds the
        /// views, so both construction paths end up with the same content.
        /// </summary>
        public BackupPreferencesTabView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public BackupPreferencesTabView()
        {
            Initialize();
        }

        private void Initialize()
        {
            Label = Strings.clouddrive_desktop_preferences_backup_title;

            CreateAndAddViews();
            // Must follow CreateAndAddViews, since every constraint names the label or button and
            // both must already be subviews of View.
            CreateConstraints();
        }
        #endregion

        private void CreateAndAddViews()
        {
            _resetBackupLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Bezeled = false,
                StringValue = Strings.clouddrive_desktop_preferences_backup_reset_title,
                Font = NSFont.BoldSystemFontOfSize(13.0f),
                TextColor = UIExtensions.NormalFontColor,
                Alignment = NSTextAlignment.Left
            };

            _resetBackupButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Title = Strings.clouddrive_desktop_preferences_backup_reset_button_text,
                Font = NSFont.SystemFontOfSize(12.0f),
                BezelStyle = NSBezelStyle.Rounded,
                Alignment = NSTextAlignment.Center
            };

            View.AddSubview(_resetBackupLabel);
            View.AddSubview(_resetBackupButton);
        }

        private void CreateConstraints()
        {
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_resetBackupLabel, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Top,
                    1, 21),
                NSLayoutConstraint.Create(_resetBackupLabel, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Left,
                    1, 21),
                NSLayoutConstraint.Create(_resetBackupButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _resetBackupLabel, NSLayoutAttribute.Bottom,
                    1, 10),
                NSLayoutConstraint.Create(_resetBackupButton, NSLayoutAttribute.Left,
                    NSLayoutRelation.Equal, _resetBackupLabel, NSLayoutAttribute.Left,
                    1, 0)
            });
        }

        /// <summary>
        /// Declared new, so it runs only when called through a BackupPreferencesTabView reference;
        /// a call through the base type or IDisposable reaches the base Dispose instead and skips
        /// the two controls.
        /// </summary>
        public new void Dispose()
        {
            _resetBackupLabel.Dispose();
            _resetBackupButton.Dispose();

            base.Dispose();
        }
    }
}
