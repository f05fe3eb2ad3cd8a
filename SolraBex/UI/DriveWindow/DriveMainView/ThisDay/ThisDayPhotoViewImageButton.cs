/*
 * Image-only button that stays fully transparent until the pointer is over it, then shows at 80%
 * opacity with a pointing-hand cursor. The image is drawn centered at ImageSize instead of being
 * scaled to the frame. ButtonSize is reported as the intrinsic size used by Auto Layout. A
 * tracking area, rebuilt on each UpdateTrackingAreas, drives the hover changes.
 */
using System;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class ThisDayPhotoViewImageButton : NSButton
	{
		private NSTrackingArea _trackingArea;

		public CGSize ButtonSize { get; set; }
		public CGSize ImageSize { get; set; }

		public ThisDayPhotoViewImageButton(NSImage image, CGSize imageSize, CGSize buttonSize)
		{
			if (image == null)
				throw new ArgumentNullException("image", "[NullGuard] image is null.");
			Initialize();
			Identifier = "ThisDayPhotoViewImageButton";
			Image = image;
			ImageSize = imageSize;
			ButtonSize = buttonSize;
			Title = string.Empty;

			// Starts invisible. Only hovering raises the alpha.
			AlphaValue = 0f;
		}

		private void Initialize()
		{
			TranslatesAutoresizingMaskIntoConstraints = false;
			WantsLayer = true;
		}

		/// <summary>
		/// On exit the pointing-hand cursor rect is removed and an arrow rect is added over the
		/// same bounds. NeedsDisplay then forces a redraw.
		/// </summary>
		private void RefreshHoverState(bool isHovering)
		{
			if (isHovering)
			{
				AddCursorRect(Bounds, AppKit.NSCursor.PointingHandCursor);
				AlphaValue = 0.8f;
			}
			else
			{
				RemoveCursorRect(Bounds, AppKit.NSCursor.PointingHandCursor);
				AddCursorRect(Bounds, AppKit.NSCursor.ArrowCursor);
				AlphaValue = 0f;
			}

			NeedsDisplay = true;
		}

		/// <summary>
		/// Centering uses dirtyRect. For example, a 40x40 dirty rect with a 24x24 image draws the
		/// image at (8, 8).
		/// </summary>
		public override void DrawRect(CGRect dirtyRect)
		{
			var x = (dirtyRect.Width - ImageSize.Width) / 2;
			var y = (dirtyRect.Height - ImageSize.Height) / 2;
			Image.Draw(new CGRect(x, y, ImageSize.Width, ImageSize.Height));
		}

		public override CGSize IntrinsicContentSize
		{
			get
			{
				return ButtonSize;
			}
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			if (_trackingArea != null)
				RemoveTrackingArea(_trackingArea);
			_trackingArea = new NSTrackingArea(
					Bounds,
					NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
					this,
					null);
			AddTrackingArea(_trackingArea);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			if (theEvent == null)
				throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");

			// Events from any other tracking area do not change the hover state, but are still
			// passed to base.
			if (theEvent.TrackingArea == _trackingArea)
				RefreshHoverState(true);
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			if (theEvent == null)
				throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");

			if (theEvent.TrackingArea == _trackingArea)
				RefreshHoverState(false);
			base.MouseExited(theEvent);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_trackingArea?.Dispose();
			}
			_trackingArea = null;
			base.Dispose(disposing);
		}
	}
}
