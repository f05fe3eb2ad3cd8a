/*
 * A custom-drawn AppKit button that paints its own background shape, optional border, image and
 * bold title, with colours chosen from the enabled, pressed (Highlighted) and hover states. The
 * static factories create a button and apply one of the Set*Style methods, which overwrite the
 * colour, padding and corner fields that DrawRect reads. A tracking area drives MouseEntered and
 * MouseExited, which flip MouseHover, swap the hover image and request a redraw.
 * IntrinsicContentSize measures the title with the same bold font used for drawing, so Auto Layout
 * sizes the button to fit its content plus padding.
 */
using System;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls {
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name so nibs and storyboards can
	/// instantiate it.
	/// </summary>
	[Register("DriveButton")]
	public class DriveButton : BaseDriveButton {
		/// <summary>
		/// Cleared on every mouse exit and passed to the drawing routine; colour selection there
		/// uses Highlighted instead.
		/// </summary>
		bool _isActive;

		/// <summary>
		/// Added as a cursor rect over the whole bounds while the pointer hovers; see
		/// ResetCursorRects.
		/// </summary>
		NSCursor hoverCursor = NSCursor.PointingHandCursor;

		public NSCursor HoverCursor {
			get { return hoverCursor; }
			set { hoverCursor = value; }
		}

		// public hover colors settings
		NSLineBreakMode _titleLineBreakMode = NSLineBreakMode.TruncatingMiddle;

		public NSLineBreakMode TitleLineBreakMode {
			get { return _titleLineBreakMode; }
			set { _titleLineBreakMode = value; }
		}
		NSColor normalTextColor = UIExtensions.PrimaryButtonTextColor;

		public NSColor NormalTextColor {
			get { return normalTextColor; }
			set { normalTextColor = value; }
		}

		NSColor normalBackgroundColor = UIExtensions.PrimaryButtonColor;

		public NSColor NormalBackgroundColor {
			get { return normalBackgroundColor; }
			set { normalBackgroundColor = value; }
		}

		NSColor hoverTextColor = UIExtensions.PrimaryButtonHoverTextColor;

		public NSColor HoverTextColor {
			get { return hoverTextColor; }
			set { hoverTextColor = value; }
		}

		NSColor hoverBackgroundColor = UIExtensions.PrimaryButtonHoverColor;

		public NSColor HoverBackgroundColor {
			get { return hoverBackgroundColor; }
			set { hoverBackgroundColor = value; }
		}

		NSColor activeTextColor = UIExtensions.PrimaryButtonActiveTextColor;

		public NSColor ActiveTextColor {
			get { return activeTextColor; }
			set { activeTextColor = value; }
		}

		NSColor activeBackgroundColor = UIExtensions.PrimaryButtonActiveColor;

		public NSColor ActiveBackgroundColor {
			get { return activeBackgroundColor; }
			set { activeBackgroundColor = value; }
		}

		NSColor disabledTextColor = UIExtensions.PrimaryButtonDisabledTextColor;

		public NSColor DisabledTextColor {
			get { return disabledTextColor; }
			set { disabledTextColor = value; }
		}

		NSColor disabledBackgroundColor = UIExtensions.PrimaryButtonDisabledColor;

		public NSColor DisabledBackgroundColor {
			get { return disabledBackgroundColor; }
			set { disabledBackgroundColor = value; }
		}

		NSColor strokeColor = NSColor.Clear;

		public NSColor StrokeColor {
			get { return strokeColor; }
			set { strokeColor = value; }
		}

		float strokeWidth = 2;

		public float StrokeWidth {
			get { return strokeWidth; }
			set { strokeWidth = value; }
		}

		NSColor strokeTextColor = NSColor.Clear;

		public NSColor StrokeTextColor {
			get { return strokeTextColor; }
			set { strokeTextColor = value; }
		}

		/// <summary>
		/// A negative attributed-string stroke width both fills and outlines the glyphs, so with
		/// the default clear StrokeTextColor the title looks like plain filled text.
		/// </summary>
		float strokeTextWidth = -1;

		public float StrokeTextWidth {
			get { return strokeTextWidth; }
			set { strokeTextWidth = value; }
		}

		float fontSize = 11;

		public float FontSize {
			get { return fontSize; }
			set { fontSize = value; }
		}

		float horizontalPadding = 24;

		public float HorizontalPadding {
			get { return horizontalPadding; }
			set { horizontalPadding = value; }
		}

		float verticalPadding = 5;

		public float VerticalPadding {
			get { return verticalPadding; }
			set { verticalPadding = value; }
		}

		/// <summary>
		/// The same radius of 8 on every corner; LayoutParams.Empty switches drawing to a plain
		/// rectangle filling the dirty rect.
		/// </summary>
		LayoutParams cornerRadius = LayoutParams.FromLTRB(8);

		public LayoutParams CornerRadius {
			get { return cornerRadius; }
			set { cornerRadius = value; }
		}

		float imagePadding = 4;

		public float ImagePadding {
			get { return imagePadding; }
			set { imagePadding = value; }
		}

		/// <summary>
		/// Empty means use the image's own size, both when measuring and when drawing.
		/// </summary>
		CGSize imageSize = CGSize.Empty;

		public CGSize ImageSize {
			get { return imageSize; }
			set { imageSize = value; }
		}

		/// <summary>
		/// With the default of 1, a disabled button is not faded; it only switches to the disabled
		/// colours.
		/// </summary>
		float disabledAlphaValue = 1;

		public float DisabledAlphaValue {
			get { return disabledAlphaValue; }
			set { disabledAlphaValue = value; }
		}

		/// <summary>
		/// Every constructor turns off autoresizing-mask translation, so the button is positioned
		/// by constraints and sized by IntrinsicContentSize.
		/// </summary>
		public DriveButton() {
			TranslatesAutoresizingMaskIntoConstraints = false;
		}

		/// <summary>
		/// Used when the button is loaded from an archived nib.
		/// </summary>
		public DriveButton(NSCoder coder) : base(coder) {
			TranslatesAutoresizingMaskIntoConstraints = false;
		}

		/// <summary>
		/// Used when the runtime wraps an existing native instance.
		/// </summary>
		public DriveButton(IntPtr handle) : base(handle) {
			TranslatesAutoresizingMaskIntoConstraints = false;
		}

		/// <summary>
		/// Relies on the field initialisers, which already hold the primary colours, so no style
		/// call is needed.
		/// </summary>
		public static DriveButton PrimaryButton(
			string title) {
			return new DriveButton { Title = title };
		}

		public static DriveButton SecondaryButton(
			string title) {
			var result = new DriveButton { Title = title };
			result.SetSecondaryStyle();
			return result;
		}

		public static DriveButton TertiaryButton(
			string title) {
			var result = new DriveButton { Title = title };
			result.SetTertiaryStyle();
			return result;
		}

		public static DriveButton WhiteButton(
			string title) {
			var result = new DriveButton { Title = title };
			result.SetWhiteButtonStyle();
			return result;
		}

		public static DriveButton ImageButton(
			NSImage image,
			CGSize size) {
			var result = new DriveButton { Image = image, ImageSize = size, Title = string.Empty };
			result.SetImageButtonStyle();
			return result;
		}

		public static DriveButton ImageToggleButton(
			NSImage normalImage,
			NSImage hoverImage,
			CGSize size
			) {
			// NormalImage must be set after ImageButton, because its setter also reassigns Image
			// and lets MouseExited restore it; a plain ImageButton leaves NormalImage null, so
			// exiting does not swap images back.
			var result = ImageButton(normalImage, size);
			result.NormalImage = normalImage;
			result.HoverImage = hoverImage;
			return result;
		}

		public static DriveButton TextButton(string title) {
			var result = new DriveButton { Title = title };
			result.SetTextButtonStyle();
			return result;
		}

		public static DriveButton PopUpButton(string title) {
			var result = new DriveButton { Title = title };
			result.SetPopupStyle();
			return result;
		}

		public static DriveButton HyperlinkButton(string title) {
			var result = new DriveButton { Title = title };
			result.SetHyperlinkStyle();
			return result;
		}

		public NSUnderlineStyle TextUnderlineStyle { get; set; }

		protected bool MouseHover { get; set; }

		NSImage _normalImage;
		public NSImage NormalImage {
			get { return _normalImage; }
			set {
				_normalImage = value;
				Image = _normalImage;
				NeedsDisplay = true;
			}
		}

		public NSImage HoverImage { get; set; }
		public bool RoundImage { get; set; }

		/// <summary>
		/// Zero padding and stroke make the intrinsic size equal the image size; an empty corner
		/// radius makes drawing fill the dirty rect with the clear background instead of a rounded
		/// shape.
		/// </summary>
		public void SetImageButtonStyle(bool roundImage = false) {
			ActiveBackgroundColor = NormalBackgroundColor = HoverBackgroundColor = NSColor.Clear;
			VerticalPadding = HorizontalPadding = ImagePadding = StrokeWidth = 0;
			CornerRadius = LayoutParams.Empty;
			RoundImage = roundImage;
		}

		/// <summary>
		/// Each style method overwrites only the properties it names, so colours set before calling
		/// it are lost, while untouched fields such as padding keep their current values.
		/// </summary>
		public void SetSecondaryStyle() {
			NormalTextColor = UIExtensions.SecondaryButtonTextColor;
			NormalBackgroundColor = UIExtensions.SecondaryButtonColor;
			HoverTextColor = UIExtensions.SecondaryButtonHoverTextColor;
			HoverBackgroundColor = UIExtensions.SecondaryButtonHoverColor;
			ActiveTextColor = UIExtensions.SecondaryButtonActiveTextColor;
			ActiveBackgroundColor = UIExtensions.SecondaryButtonActiveColor;
			DisabledTextColor = UIExtensions.SecondaryButtonDisabledTextColor;
			DisabledBackgroundColor = UIExtensions.SecondaryButtonDisabledColor;
		}

		public void SetTertiaryStyle() {
			NormalTextColor = UIExtensions.TertiaryButtonTextColor;
			NormalBackgroundColor = UIExtensions.TertiaryButtonColor;
			HoverTextColor = UIExtensions.TertiaryButtonHoverTextColor;
			HoverBackgroundColor = UIExtensions.TertiaryButtonHoverColor;
			ActiveTextColor = UIExtensions.TertiaryButtonTextColor;
			ActiveBackgroundColor = UIExtensions.TertiaryButtonActiveColor;
			DisabledTextColor = UIExtensions.TertiaryButtonDisabledTextColor;
			DisabledBackgroundColor = UIExtensions.TertiaryButtonDisabledColor;
			CornerRadius = LayoutParams.Empty;
			StrokeWidth = 0;
		}

		public void SetWhiteButtonStyle() {
			NormalBackgroundColor = UIExtensions.WhiteButtonColor;
			HoverTextColor = NormalTextColor = UIExtensions.WhiteButtonTextColor;
			ActiveTextColor = UIExtensions.WhiteButtonTextColor;
			HoverBackgroundColor = UIExtensions.TertiaryButtonActiveColor;
			ActiveBackgroundColor = UIExtensions.WhiteButtonColor;
			DisabledTextColor = UIExtensions.WhiteButtonDisabledTextColor;
			DisabledBackgroundColor = UIExtensions.WhiteButtonDisabledColor;
		}

		public void SetPopupStyle() {
			NormalTextColor = UIExtensions.PopUpButtonTextColor;
			NormalBackgroundColor = UIExtensions.PopUpButtonColor;
			HoverTextColor = UIExtensions.PopUpButtonHoverTextColor;
			HoverBackgroundColor = UIExtensions.PopUpButtonHoverColor;
			ActiveTextColor = UIExtensions.PopUpButtonActiveTextColor;
			ActiveBackgroundColor = UIExtensions.PopUpButtonActiveColor;
			DisabledTextColor = UIExtensions.PopUpButtonDisabledTextColor;
			DisabledBackgroundColor = UIExtensions.PopUpButtonDisabledColor;
		}

		/// <summary>
		/// Order matters: the tertiary style is applied first and its backgrounds are then replaced
		/// with clear, giving an underlined text-only look with no padding.
		/// </summary>
		public void SetHyperlinkStyle() {
			SetTertiaryStyle();
			ActiveBackgroundColor = NormalBackgroundColor = HoverBackgroundColor = NSColor.Clear;
			HorizontalPadding = VerticalPadding = 0;
			TextUnderlineStyle = NSUnderlineStyle.Single;
		}

		/// <summary>
		/// Builds on the hyperlink style, then swaps in the primary text colour for the normal,
		/// hover and active states and removes the underline.
		/// </summary>
		public void SetTextButtonStyle() {
			SetHyperlinkStyle();
			HoverTextColor = NormalTextColor = UIExtensions.PrimaryTextColor;
			ActiveTextColor = UIExtensions.PrimaryTextColor;
			TextUnderlineStyle = NSUnderlineStyle.None;
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			DrawDriveButton(dirtyRect, NormalTextColor, NormalBackgroundColor, HoverTextColor, HoverBackgroundColor, ActiveTextColor, ActiveBackgroundColor, StrokeColor, StrokeWidth, MouseHover, _isActive, Title, FontSize);
		}

		/// <summary>
		/// Example with a title measuring 50 by 14 and default padding 24 and 5: width is 50 + 48 =
		/// 98 and height 14 + 10 = 24. Adding a 16 by 16 image gives width 50 + 4 + 16 + 48 = 118
		/// and height max(14, 16) + 10 = 26.
		/// </summary>
		public override CGSize IntrinsicContentSize {
			get {
				nfloat width = 0;
				nfloat height = 0;
				if (!string.IsNullOrEmpty(Title)) {
					NSStringAttributes stringAttrs = new NSStringAttributes {
						Font = NSFont.BoldSystemFontOfSize(FontSize)
					};
					var size = new NSString(Title).StringSize(stringAttrs);
					width += size.Width;
					height += size.Height;
				}
				if (Image != null) {
					width += ImagePadding;
					width += ImageSize.IsEmpty ? Image.Size.Width : ImageSize.Width;
					// The taller of the title and image is used; vertical padding is added
					// afterwards, not to each.
					height = NMath.Max(height, ImageSize.IsEmpty ? Image.Size.Height : ImageSize.Height);
				}
				width += HorizontalPadding * 2;
				height += VerticalPadding * 2;
				return new CGSize(width, height);
			}
		}

		void DrawDriveButton(CGRect rect, NSColor normalText, NSColor normalBackground, NSColor hoverText, NSColor hoverBackground, NSColor activeText, NSColor activeBackground, NSColor strokeColor, nfloat strokeWidth, bool hovering, bool active, string stringValue, nfloat fontSize) {
			// drawing context
			NSGraphicsContext ctx = NSGraphicsContext.CurrentContext;

			// retrieve colour and gradient
			NSColor textColor = Enabled ? Highlighted ? activeText : hovering ? hoverText : normalText : DisabledTextColor;
			NSColor backgroundColor = Enabled ? Highlighted ? activeBackground : hovering ? hoverBackground : normalBackground : DisabledBackgroundColor;
			// Fades the whole view when disabled, including image and title.
			AlphaValue = (nfloat)(Enabled ? 1 : DisabledAlphaValue);

			// save current content and fill colour
			ctx.SaveGraphicsState();

			// drawe the shape
			NSBezierPath path = null;
			if (CornerRadius.IsEmpty) {
				path = NSBezierPath.FromRect(rect);
			} else {
				// Replaces the dirty rect with one sized from IntrinsicContentSize and inset by
				// half a point on each side, so the rounded shape follows the measured content and
				// sits within it.
				rect = new CGRect(0.5f, 0.5f, IntrinsicContentSize.Width - 1f, IntrinsicContentSize.Height - 1f);
				path = DrawBezierPath(rect, CornerRadius.T, CornerRadius.L, CornerRadius.R, CornerRadius.B);
			}

			// set background
			backgroundColor.SetFill();
			path.Fill();

			// draw a stroke around it
			if (strokeWidth > 0) {
				// Drawn after the fill so the border lies on top of the background edge.
				strokeColor.SetStroke();
				path.LineWidth = strokeWidth;
				path.Stroke();
			}

			// stuff to draw
			var attrs = new NSStringAttributes {
				Font = NSFont.BoldSystemFontOfSize(FontSize),
				ForegroundColor = textColor,
				StrokeColor = StrokeTextColor,
				StrokeWidth = StrokeTextWidth,
				ParagraphStyle = new NSMutableParagraphStyle {
					Alignment = NSTextAlignment.Center,
					LineBreakMode = TitleLineBreakMode
				}
			};
			// The style is stored as an enum property but the attribute takes its integer value.
			attrs.UnderlineStyle = (int)TextUnderlineStyle;

			// measure
			var textSizeText = new NSString(Title).StringSize(attrs);
			var imageSize = Image != null ? ImageSize.IsEmpty ? Image.Size : ImageSize : CGSize.Empty;
			// The image padding is counted only when there is an image size, so a title-only
			// button starts its text at totalStart.
			var imageDrawingSize = imageSize.IsEmpty ? 0 : imageSize.Width + ImagePadding;
			var totalSize = textSizeText.Width + imageDrawingSize;

			// compute start
			var totalPadding = rect.Width - totalSize;
			// Centres image and title together. Example: rect width 100, text 40, image 16 plus
			// padding 4 gives total 60, so totalStart is 20; the image is drawn at x 20 and the
			// text at x 40.
			var totalStart = totalPadding / 2;
			if (totalStart < 0) {
				// When content is wider than the rect the centred start would be negative, so
				// drawing starts at the left padding instead.
				totalStart = HorizontalPadding;
			}

			// draw the image
			if (Image != null) {
				if (RoundImage) {
					// A round image is placed at the left padding, not at totalStart, and is
					// clipped to an ellipse.
					AddRoundMaskToImage(rect, imageSize);
				} else {
					nfloat x = totalStart;
					nfloat y = (rect.Height - imageSize.Height) / 2;
					Image.Draw(new CGRect(x, y, imageSize.Width, imageSize.Height));
				}
			}

			// draw the text
			if (!string.IsNullOrEmpty(Title)) {
				textColor.SetFill();
				nfloat x = totalStart + imageDrawingSize;
				nfloat y = (rect.Height - textSizeText.Height) / 2;
				var textToDraw = new NSAttributedString(Title, attrs);
				nfloat width = textSizeText.Width;
				// Narrows the text box so the paragraph style's line-break mode (middle truncation
				// by default) shortens the title. Example: rect 100, padding 24, text 120, no
				// image: totalStart falls back to 24, and the width becomes 100 - 24 - 24 = 52.
				if (width + x > rect.Width) {
					width = rect.Width - x - HorizontalPadding;
				}
				textToDraw.DrawString(new CGRect(x, y, width, textSizeText.Height));
			}

			// restore content
			ctx.RestoreGraphicsState();
		}

		/// <summary>
		/// The graphics state is saved and restored around the clip so the ellipse does not
		/// restrict the title drawn afterwards.
		/// </summary>
		void AddRoundMaskToImage(CGRect rect, CGSize imageSize) {
			nfloat x = rect.X + HorizontalPadding;
			// Vertical centring is rounded up to a whole point.
			nfloat y = rect.Y + (nfloat)NMath.Ceiling(((rect.Height - imageSize.Height) / 2.0f));
			CGContext context = NSGraphicsContext.CurrentContext.CGContext;
			context.SaveState();
			var avatarPath = NSBezierPath.FromRoundedRect(
				new CGRect(x, y, imageSize.Width, imageSize.Height),
				imageSize.Width / 2f,
				imageSize.Height / 2f
			);

			//clip the next drawing operations to within this NSBezierPath shape
			avatarPath.AddClip();

			Image.Draw(new CGRect(x, y, imageSize.Width, imageSize.Height));
			context.RestoreState();
		}

		/// <summary>
		/// Each side stops short of its corner by that corner's radius, then a cubic curve whose
		/// two control points both sit on the corner carries the path the same distance along the
		/// next side, rounding the corner.
		/// </summary>
		NSBezierPath DrawBezierPath(CGRect rect, float curveTopLeft, float curveBottomLeft, float curverTopRight, float curveBottomRight) {
			NSBezierPath path = new NSBezierPath();
			CGPoint topLeft = new CGPoint(rect.GetMinX(), rect.GetMinY());
			path.MoveTo(new CGPoint(topLeft.X + curveTopLeft, topLeft.Y));
			CGPoint topRight = new CGPoint(rect.GetMaxX(), rect.GetMinY());
			path.LineTo(new CGPoint(topRight.X - curverTopRight, topRight.Y));
			path.CurveTo(new CGPoint(topRight.X, topRight.Y + curverTopRight), topRight, topRight);
			CGPoint bottomRight = new CGPoint(rect.GetMaxX(), rect.GetMaxY());
			path.LineTo(new CGPoint(bottomRight.X, bottomRight.Y - curveBottomRight));
			path.CurveTo(new CGPoint(bottomRight.X - curveBottomRight, bottomRight.Y), bottomRight, bottomRight);
			CGPoint bottomLeft = new CGPoint(rect.GetMinX(), rect.GetMaxY());
			path.LineTo(new CGPoint(bottomLeft.X + curveBottomLeft, bottomLeft.Y));
			path.CurveTo(new CGPoint(bottomLeft.X, bottomLeft.Y - curveBottomLeft), bottomLeft, bottomLeft);
			path.LineTo(new CGPoint(topLeft.X, topLeft.Y + curveTopLeft));
			path.CurveTo(new CGPoint(topLeft.X + curveTopLeft, topLeft.Y), topLeft, topLeft);
			return path;
		}

		NSTrackingArea _trackingArea = null;

		/// <summary>
		/// AppKit calls this when the view's geometry changes; the old area is removed first so
		/// only one area covering the current bounds stays registered.
		/// </summary>
		public override void UpdateTrackingAreas() {
			base.UpdateTrackingAreas();
			// Remove current tracking area
			if (_trackingArea != null) {
				RemoveTrackingArea(_trackingArea);
			}

			// Create tracking area for "enter", "exit" and "activeAlways" events
			_trackingArea = new NSTrackingArea(
				Bounds,
				NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited,
				this,
				null
			);
			// ActiveAlways delivers enter and exit events even when the window is not key, and the
			// owner is this view, so MouseEntered and MouseExited below receive them.
			AddTrackingArea(_trackingArea);
		}

		public override void MouseEntered(NSEvent theEvent) {
			MouseHover = true;
			ResetCursorRects();
			// Hover changes the colours chosen in DrawDriveButton, so a redraw is needed.
			SetNeedsDisplay();
			if (HoverImage != null) {
				Image = HoverImage;
			}
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent) {
			MouseHover = false;
			// Leaving the button also clears the active flag, so a press that is dragged outside
			// does not stay marked.
			_isActive = false;
			ResetCursorRects();
			SetNeedsDisplay();
			if (NormalImage != null) {
				Image = NormalImage;
			}
			base.MouseExited(theEvent);
		}

		// This method is not guaranteed to be called when you expect, so avoid using it. See: https://developer.apple.com/library/mac/#documentation/Cocoa/Reference/ApplicationKit/Classes/NSView_Class/index.html#//apple_ref/occ/instm/NSView/resetCursorRects
		public override void ResetCursorRects() {
			// The cursor rect exists only while hovering; otherwise it is removed for the same
			// bounds and cursor.
			if (MouseHover) {
				AddCursorRect(Bounds, HoverCursor);
			} else if (HoverCursor != null) {
				RemoveCursorRect(Bounds, HoverCursor);
			}

			base.ResetCursorRects();
		}
	}
}
