/*
 * A table column header cell that fills its frame, then draws its title in a fixed font size and
 * the shared header colour. The title is inset by TextMargin on both sides, and an optional Icon
 * is right-aligned inside that inset area.
 */
using System;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls.TableControls
{
    public class TableHeaderCell : NSTableHeaderCell
    {
		public float FontSize { get; set; } = 12;
		/// <summary>
		/// Removed from both the left and right of the title rectangle.
		/// </summary>
		public float TextMargin { get; set; } = 7;
		/// <summary>
		/// Gap between the icon's right edge and the inset title rectangle's right edge.
		/// </summary>
		public float IconMargin { get; set; } = 7;

        public TableHeaderCell(IntPtr handle)
            : base(handle)
        {
        }

        public TableHeaderCell()
        {
        }

        [CanBeNull]
        public NSImage Icon { get; set; }
        /// <summary>
        /// Always returns the shared header colour, so each header's title uses the same colour.
        /// </summary>
        public override NSColor TextColor => UIExtensions.TableViewHeaderFontColor;

        public override void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
            if (inView == null)
            {
                throw new ArgumentNullException(nameof(inView), $"[NullGuard] {nameof(inView)} is null.");
            }

			// Painted before the base drawing, so the title and icon show over it; with no
			// BackgroundColor the fill uses whatever colour was set last.
			BackgroundColor?.SetFill();
			var nsBezierPath = NSBezierPath.FromRect(cellFrame);
			nsBezierPath.Fill();

            base.DrawWithFrame(cellFrame, inView);
        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            if (inView == null)
            {
                throw new ArgumentNullException(nameof(inView), $"[NullGuard] {nameof(inView)} is null.");
            }

            var titleRect = TitleRectForBounds(cellFrame);
            titleRect = titleRect.Inset(TextMargin, 0);
            // Rebuilt on every draw from Title, so a changed title shows on the next redraw; a
            // null Title draws as empty text.
            AttributedStringValue = UIExtensions.FromString(Title ?? string.Empty, FontSize, TextColor);

            if (Icon != null)
            {
                // The icon's top aligns with the title's Y. If the inset rectangle ends at x =
                // 193, a 12-wide icon with IconMargin 7 is drawn at x = 174.
                var imageRect = new CGRect(titleRect.GetMaxX() - Icon.Size.Width - IconMargin, titleRect.Y, Icon.Size.Width, Icon.Size.Height);
                Icon.Draw(imageRect);
            }

            // The base draws the title into the inset rectangle rather than the full frame, which
            // is what applies TextMargin.
            base.DrawInteriorWithFrame(titleRect, inView);
        }
    }
}
