/*
 * Draws a filled rounded-rectangle button on top of CustomCursorButton, using the state color as
 * the fill and drawing the title itself. It replaces the base updateButtonState so that the state
 * color goes to the cell background instead of the title, and images are not swapped. MouseDown
 * and MouseUp maintain the pressed flag, and the button's click handling runs only when the mouse
 * is released inside.
 */
using System;
using System.Runtime.CompilerServices;

using AppKit;
using NullGuard;

using CoreGraphics;

using Foundation;

#pragma warning disable CS0618
namespace Amazon.CloudDrive.Controls
{
    [Register("SolidButton")]
    public class SolidButton : CustomCursorButton
    {
        private float _cornerRadius;
        public float CornerRadius
        {
            get
            {
                return _cornerRadius;
            }
            set
            {
                _cornerRadius = value;
                updateButtonState();
            }
        }

        public SolidButton(IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SolidButton([NullGuard(ValidationFlags.Arguments)] NSCoder coder) : base(coder) {
            Initialize();
        }

        public SolidButton() {
            Initialize();
        }

        /// <summary>
        /// Every constructor runs this. Each setter here calls updateButtonState, so a state color
        /// is computed before the view is awake.
        /// </summary>
        private void Initialize()
        {
            CornerRadius = 4;
            FontColor = NSColor.Black;
            DisabledFontColor = NSColor.Gray;
        }

        /// <summary>
        /// Replaces the base AwakeFromNib. It sets the pointing hand cursor and stops the cell from
        /// dimming its image when disabled.
        /// </summary>
        public override void AwakeFromNib()
        {
            Cursor = NSCursor.PointingHandCursor;
            Cell.ImageDimsWhenDisabled = false;
            updateButtonState();
        }

        /// <summary>
        /// Adds 35 points of width and takes the taller of the font's bounding height and the base
        /// height. For example, a 60 by 20 base size with a 22-point font box gives 95 by 22.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                return new CGSize(base.IntrinsicContentSize.Width + 35, Math.Max(Font.BoundingRectForFont.Height, base.IntrinsicContentSize.Height));
            }
        }

        /// <summary>
        /// Writes the styled title back to AttributedTitle on each draw, using FontColor or
        /// DisabledFontColor rather than the state color. The vertical offset is truncated to an
        /// int: a 30-point bounds, a 16-point title and an UnderlinePosition of -1.5 give 7 - 1.5 =
        /// 5.5, so the title is drawn at 5.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            var path = NSBezierPath.FromRoundedRect(Bounds, CornerRadius, CornerRadius);

            if (_currentColor != null)
            {
                _currentColor.SetFill();
                path.Fill();
            }

            var fullRange = new NSRange(0, AttributedTitle.Length);

            var textStyle = new NSMutableParagraphStyle();
            textStyle.Alignment = NSTextAlignment.Center;
            textStyle.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            var titleWithStyle = new NSMutableAttributedString(AttributedTitle);
            titleWithStyle.AddAttribute(NSStringAttributeKey.ParagraphStyle, textStyle, fullRange);
            titleWithStyle.AddAttribute(NSStringAttributeKey.BaselineOffset, new NSNumber(0), fullRange);
            titleWithStyle.AddAttribute(NSStringAttributeKey.ForegroundColor, Enabled ? FontColor : DisabledFontColor, fullRange);
            AttributedTitle = titleWithStyle;

            var yOffset = (int)(((Bounds.Height - AttributedTitle.Size.Height) / 2) + Font.UnderlinePosition);
            var anchor = new CGPoint(0, yOffset);
            AttributedTitle.DrawString(anchor);
        }

        /// <summary>
        /// Goes through the base setter, which resets cursor rects, and then recomputes the
        /// background, so disabling shows DisabledColor at once.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                updateButtonState();
            }
        }

        /// <summary>
        /// A press that starts while the mouse is not inside the tracking area does not set the
        /// pressed state.
        /// </summary>
        public override void MouseDown([NullGuard(ValidationFlags.Arguments)] NSEvent theEvent) {
            if (Enabled)
            {
                if (_mouseInside)
                {
                    _mouseDown = true;
                }
                updateButtonState();
            }
        }

        /// <summary>
        /// Clears the pressed state, then passes the event to NSButton's MouseDown only if the
        /// mouse is still inside, so releasing outside produces no click.
        /// </summary>
        public override void MouseUp([NullGuard(ValidationFlags.Arguments)] NSEvent theEvent)
        {
            if (Enabled)
            {
                _mouseDown = false;
                updateButtonState();
                if (_mouseInside)
                {
                    base.MouseDown(theEvent);
                }
            }
        }

        protected override void updateButtonState()
        {
            if (!Enabled)
            {
                _currentColor = DisabledColor;
            }
            else if (_mouseDown)
            {
                _currentColor = ClickColor;
            }
            else if (_mouseInside)
            {
                _currentColor = HoverColor;
            }
            else
            {
                _currentColor = NormalColor;
            }

            setBackgroundColor(_currentColor);
            ResetCursorRects();
        }

        /// <summary>
        /// Turns off the bezel so that only the custom fill shows. A null color leaves the cell
        /// background as it was.
        /// </summary>
        void setBackgroundColor(NSColor color)
        {
            if (Bordered)
            {
                Bordered = false;
            }

            if (color != null)
            {
                _currentColor = color;
                Cell.BackgroundColor = color;
            }
        }
    }
}
