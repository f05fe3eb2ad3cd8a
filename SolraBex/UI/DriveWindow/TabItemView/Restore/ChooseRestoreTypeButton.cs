/*
 * Draws a fixed 216 by 189 button with a rounded light grey outline that turns thicker and blue
 * while the mouse is over it, and lays out an optional image and title inside it. The image is
 * centered, and when a title exists it is offset by ImageToTextPadding to make room for the text.
 * The title is centered horizontally and placed past the image's far edge, or centered vertically
 * when no image was drawn. ImageSize and FontSize are read at draw time and are zero unless set.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls.Buttons;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class ChooseRestoreTypeButton : PhotosButton
    {
        #region Constructor

        public ChooseRestoreTypeButton() : base(new CGSize(216, 189))
        {
            StrokeColor = UIExtensions.LightGrey;
            StrokeWidth = 1.0f;
            CornerRadius = 8.5f;
        }
        
        #endregion

        #region Properties

        public CGSize ImageSize { get; set; }
        public float FontSize { get; set; }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Only entering and leaving change the outline (1.5 blue on enter, back to 1 grey on
        /// exit). Every event, including these two, is still passed to the base so its own mouse
        /// handling keeps working.
        /// </summary>
        protected override void HandleMouseEvent(NSEventType type)
        {
            switch (type)
            {
                case NSEventType.MouseEntered:
                    StrokeWidth = 1.5f;
                    StrokeColor = UIExtensions.CloudDriveBlue;
                    break;
                case NSEventType.MouseExited:
                    StrokeWidth = 1f;
                    StrokeColor = UIExtensions.LightGrey;
                    break;
            }
            base.HandleMouseEvent(type);
        }

        /// <summary>
        /// Example with a 216 by 189 rect, a 104 by 75 image and a title: x = (216 - 104) / 2 = 56,
        /// y = (189 - 75) / 2 = 57, minus 20.5 gives 36.5, so subviewHeight = 111.5 and the title's
        /// y becomes 111.5 + 20.5 = 132.
        /// </summary>
        protected override void DrawSubviewInRect(CGRect rect)
        {
            nfloat x = 0f;
            nfloat y = 0f;
            nfloat subviewHeight = 0;
            var hasTitle = !string.IsNullOrEmpty(Title);

            if (Image != null)
            {
                x = (rect.Width - ImageSize.Width) / 2;
                y = (rect.Height - ImageSize.Height) / 2;
                if (hasTitle)
                {
                    y -= ImageToTextPadding;
                }

                // Records the image's far edge. It stays 0 when there is no image, which is what
                // later selects vertical centering for the title.
                subviewHeight = y + ImageSize.Height;

                // draw image
                Image.Draw(new CGRect(x, y, ImageSize.Width, ImageSize.Height));
            }

            if (hasTitle)
            {
                var stringAttributes = new NSStringAttributes
                {
                    Font = NSFont.SystemFontOfSize(FontSize),
                    ForegroundColor = TextColor,
                    ParagraphStyle = new NSMutableParagraphStyle
                    {
                        Alignment = NSTextAlignment.Center,
                        LineBreakMode = NSLineBreakMode.TruncatingMiddle
                    }
                };
                
                // The measured size is used for both centering and the draw rect, so the text box
                // is exactly as wide as the string.
                var size = NSStringDrawing_NSString.StringSize(new NSString(Title), stringAttributes);
                x = (rect.Width - size.Width) / 2;

                // If there was an image, set baseline for text to right below the image, else center it
                y = subviewHeight > 0 ? subviewHeight + ImageToTextPadding : (rect.Height - size.Height) / 2;

                // draw title
                var text = new NSAttributedString(Title, stringAttributes);
                text.DrawString(new CGRect(x, y, size.Width, size.Height));
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Used twice: once to offset the image when a title exists, and again as the gap between
        /// the image and the text.
        /// </summary>
        private const float ImageToTextPadding = 20.5f;

        #endregion
    }
}
