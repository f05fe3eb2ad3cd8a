using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using System;

namespace Amazon.CloudDrive.UI.Controls
{
    /// <summary>
    /// Displays label text underlined that exhibits link-like behavior when clicked.
    /// </summary>
	[Register("LinkTextField")]
    public class LinkTextField : NSTextField
    {
        /// <summary>
        /// The last text set. It is kept so the getter can return it without reading back the
        /// attributed value.
        /// </summary>
        private string _linkText;
        /// <summary>
        /// This stays null until AwakeFromNib runs, so text set before then is shown without the
        /// link styling.
        /// </summary>
        private NSStringAttributes _linkAttributes;

        /// <summary>
        /// Gets or sets the action to be performed when the text field is clicked.
        /// </summary>
        /// <value>The text field clicked action to perform.</value>
        public Action<LinkTextField> TextFieldClickedAction { get; set; }

        /// <summary>
        /// Property holding the string to be displayed
        /// </summary>
        /// <value>The link text.</value>
        public string LinkText
        {
            get => _linkText;
            set
            {
                // The attributed string is built from whatever attributes exist at this moment.
                // Later changes to _linkAttributes do not restyle text already set.
                _linkText = value;
                var attrString = new NSAttributedString(_linkText, _linkAttributes);
                AttributedStringValue = attrString;

                // The text length changes the natural width, so auto layout must measure the field
                // again.
                InvalidateIntrinsicContentSize();
            }
        }

        /// <summary>
        /// Gets or sets the amount of padding on the left and right sides of the link text.
        /// </summary>
        /// <value>The padding on the left and right sides of the link text.</value>
		public float Padding { get; set; }

        #region NSObject implementation

        /// <summary>
        /// Used by the runtime when it wraps a native instance that already exists.
        /// </summary>
        public LinkTextField(IntPtr handle) : base(handle)
        {
        }

		/// <summary>
		/// Called when the field is loaded from a nib or storyboard.
		/// </summary>
		[Export("initWithCoder:")]
		public LinkTextField(NSCoder coder) : base(coder)
		{
            if (coder is null) throw new ArgumentNullException(nameof(coder));
        }

		public LinkTextField()
        {
        }

        /// <summary>
        /// Draws the view within the given rectangle, widened by the left and right padding.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            // Add additional width for left and right padding.
            var rect = CGRect.Inflate(dirtyRect, Padding, 0);
            // Inflate widens the rect on both sides. For example, a 100-point-wide rect with a
            // Padding of 4 becomes 108 points wide and starts 4 points further left.
            base.DrawRect(rect);
        }

        /// <summary>
        /// Sets up the click handling, the link attributes and the background once the view has been loaded from the nib.
        /// </summary>
        public override void AwakeFromNib()
        {
            // Needed to show the pointing hand cursor at some point from now on. This doesn't modify the current cursor.
            ResetCursorRects();
            // A single click runs OnClick. Without this recognizer a label would not react to
            // clicks.
            var pressRecognizer = new NSClickGestureRecognizer(OnClick)
            {
                NumberOfClicksRequired = 1
            };
            AddGestureRecognizer(pressRecognizer);

            // These attributes apply only to LinkText assignments made after this point.
            _linkAttributes = new NSStringAttributes()
            {
                ForegroundColor = UIExtensions.HoverFontColor,
                UnderlineColor = UIExtensions.HoverFontColor,
                UnderlineStyle = (int)NSUnderlineStyle.Single,
            };

            // A clear background lets the label blend into whatever lies behind it.
            BackgroundColor = NSColor.Clear;
        }

        /// <summary>
        /// Installs the pointing hand cursor over the bounds of the text field.
        /// </summary>
        public override void ResetCursorRects()
        {
            // Bounds is read each time AppKit rebuilds the cursor rects, so the hand cursor
            // follows resizes. It is added before the base call so the base rects are kept as
            // well.
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
            base.ResetCursorRects();
        }

        #region Implementation details.

        // Called when the text control emits the Clicked action.
        private void OnClick()
        {
            // If no action is assigned, the click is ignored.
            TextFieldClickedAction?.Invoke(this);
        }

        #endregion

        #endregion
    }
}
