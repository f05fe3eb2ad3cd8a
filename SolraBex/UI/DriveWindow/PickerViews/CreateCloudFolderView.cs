/*
 * A passive form for naming a new folder. It holds a prompt, a text input, an error status line,
 * Create and Cancel buttons, and a spinner set inside the input's trailing edge. Initialize
 * creates and adds every subview before adding constraints, because the constraints refer to those
 * subviews. The view holds no logic of its own. A controller reads FolderName, writes
 * StatusLabelText, calls Loading around work and subscribes to the two click observables.
 */
using System;
using Foundation;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    public class CreateCloudFolderView : NSView
    {
        #region Private AppKit Controls

        /// <summary>
        /// Created once in CreateAndAddViews. The public members at the end of the class read and
        /// write them.
        /// </summary>
        private NSTextField _createFolderLabel;
        private NSTextField _createFolderInput;
        private NSTextField _statusLabel;
        private NSButton _createButton;
        private NSButton _cancelButton;
        private NSProgressIndicator _createProgressIndicator;

        #endregion

        public CreateCloudFolderView()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Lets the hosting window size this view through constraints rather than an
            // autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;

            this.SetBackgroundColor(UIExtensions.LightGrayTabBackground);

            CreateAndAddViews();
            AddConstraints();
        }

        private void CreateAndAddViews()
        {
            // A read-only, non-selectable, borderless label with a clear background, used as the
            // prompt.
            _createFolderLabel = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_createFolderLabel),
                TextColor = UIExtensions.NormalFontColor,
                StringValue = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_message
            };

            // Left editable, unlike the other text fields, so it acts as the input box.
            _createFolderInput = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(12),
                FocusRingType = NSFocusRingType.Exterior,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_createFolderInput),
                TextColor = UIExtensions.NormalFontColor
            };
            // Priority 1000 is required, so the input keeps exactly its intrinsic height and is
            // neither stretched nor squeezed vertically.
            _createFolderInput.SetContentCompressionResistancePriority(1000, NSLayoutConstraintOrientation.Vertical);
            _createFolderInput.SetContentHuggingPriorityForOrientation(1000, NSLayoutConstraintOrientation.Vertical);

            // Starts empty and shows text only when a caller sets StatusLabelText, in the error
            // color.
            _statusLabel = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(12),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_statusLabel),
                TextColor = UIExtensions.ErrorTextColor,
                StringValue = String.Empty
            };

            _createButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_clouddrivepicker_newfolderdialog_createbutton,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_createButton)
            };
            // Carriage return as the key equivalent makes the Return key press Create.
            _createButton.KeyEquivalent = "\r";

            _cancelButton = new CloudDriveButton
            {
                Title = Strings.clouddrive_desktop_clouddrivepicker_cancelbutton,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_createButton)
            };
            // The Escape character as the key equivalent makes Esc press Cancel.
            _cancelButton.KeyEquivalent = "\u001B";

            // Indeterminate and hidden while stopped, so the spinner is visible only between
            // StartAnimation and StopAnimation.
            _createProgressIndicator = new NSProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Identifier = nameof(_createProgressIndicator)
            };
            // 900 is below the input's 1000, so the input's height wins. The spinner's height is
            // then set by the constraint at 0.85 of the input height.
            _createProgressIndicator.SetContentCompressionResistancePriority(900, NSLayoutConstraintOrientation.Vertical);
            _createProgressIndicator.SetContentHuggingPriorityForOrientation(900, NSLayoutConstraintOrientation.Vertical);

            AddSubview(_createFolderLabel);
            AddSubview(_createFolderInput);
            AddSubview(_statusLabel);
            AddSubview(_createButton);
            AddSubview(_cancelButton);
            AddSubview(_createProgressIndicator);
        }

        private void AddConstraints()
        {
            // Margins are 25 points at the sides and 30 at the top and bottom. The view's height
            // follows from the chain: 30 + label + 12 + input + 30 + button + 30. The spinner is
            // square, 10 points inside the input's trailing edge and at 85% of its height; a
            // 22-point input gives an 18.7-point spinner. Cancel sits 10 points left of Create.
            // The status label occupies the 30-point gap between input and buttons.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_createFolderLabel, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1.0f, 30f),
                NSLayoutConstraint.Create(_createFolderLabel, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1.0f, 25f),
                NSLayoutConstraint.Create(_createFolderInput, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _createFolderLabel, NSLayoutAttribute.Bottom, 1.0f, 12f),
                NSLayoutConstraint.Create(_createFolderInput, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _createFolderLabel, NSLayoutAttribute.Leading, 1.0f, 0f),
                NSLayoutConstraint.Create(_createFolderInput, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1.0f, -25f),
                NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _createFolderInput, NSLayoutAttribute.Trailing, 1.0f, -10f),
                NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _createFolderInput, NSLayoutAttribute.CenterY, 1.0f, 0f),
                NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, _createFolderInput, NSLayoutAttribute.Height, 0.85f, 0f),
                NSLayoutConstraint.Create(_createProgressIndicator, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, _createProgressIndicator, NSLayoutAttribute.Height, 1.0f, 0f),
                NSLayoutConstraint.Create(_createButton, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _createFolderInput, NSLayoutAttribute.Trailing, 1.0f, 0f),
                NSLayoutConstraint.Create(_createButton, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1.0f, -30f),
                NSLayoutConstraint.Create(_createButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _createFolderInput, NSLayoutAttribute.Bottom, 1.0f, 30f),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _createButton, NSLayoutAttribute.Leading, 1.0f, -10f),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _createButton, NSLayoutAttribute.Top, 1.0f, 0f),
                NSLayoutConstraint.Create(_statusLabel, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _createFolderInput, NSLayoutAttribute.Bottom, 1.0f, 10f),
                NSLayoutConstraint.Create(_statusLabel, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _createFolderLabel, NSLayoutAttribute.Leading, 1.0f, 0f)
            });
        }

        /// <summary>
        /// The animation change is posted to the main thread, so callers may invoke this from a
        /// background continuation.
        /// </summary>
        public void Loading(bool isLoading)
        {
            InvokeOnMainThread(() =>
            {
                if (isLoading)
                {
                    _createProgressIndicator.StartAnimation(this);
                }
                else
                {
                    _createProgressIndicator.StopAnimation(this);
                }
            });
        }

        /// <summary>
        /// There is no thread hop here, unlike in Loading, so the caller must already be on the
        /// main thread as AppKit requires.
        /// </summary>
        public string StatusLabelText
        {
            get { return _statusLabel.StringValue; }
            set { _statusLabel.StringValue = value; }
        }

        /// <summary>
        /// Returns the raw input text. Trimming and validation are left to the caller.
        /// </summary>
        public string FolderName
        {
            get { return _createFolderInput.StringValue; }
            set { _createFolderInput.StringValue = value; }
        }

        /// <summary>
        /// Expression-bodied, so each access calls AsObservable again rather than returning one
        /// cached stream.
        /// </summary>
        public IObservable<System.Reactive.Unit> CreateClicked => _createButton?.AsObservable();
        public IObservable<System.Reactive.Unit> CancelClicked => _cancelButton?.AsObservable();
    }
}
