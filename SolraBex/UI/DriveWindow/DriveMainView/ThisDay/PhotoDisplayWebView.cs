/*
 * Shows one photo in a WKWebView, with a loading spinner centered over it and an invisible overlay
 * stretched over both. AddViews must be called once with the web view. It places the subviews with
 * constraints, starts the spinner and then calls ApplyMask, so the overlay is added last and sits
 * on top. The owning controller later calls ToggleSpinner to stop the spinner once the page is
 * ready.
 */
using System;
using CoreAnimation;
using CoreGraphics;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;
using WebKit;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class PhotoDisplayWebView : NSView
	{
		private NSView _maskOverlayView;
		private WKWebView _photoWebView;
		private ColoredProgressIndicator _webViewLoadingSpinner;

		public PhotoDisplayWebView()
		{
			WantsLayer = true;
			TranslatesAutoresizingMaskIntoConstraints = false;
		}

		/// <summary>
		/// Once a web view is set, later calls are ignored. An argument that is not a WKWebView is
		/// dropped silently, and the view stays empty.
		/// </summary>
		public void AddViews(NSView webView)
		{
			if (webView == null)
				throw new ArgumentNullException("webView", "[NullGuard] webView is null.");

			if (_photoWebView != null || !(webView is WKWebView))
				return;

			_webViewLoadingSpinner = new ColoredProgressIndicator();
			_webViewLoadingSpinner.SetColor(UIExtensions.WhiteButtonColor);
			_photoWebView = (WKWebView)webView;

			AddSubview(_photoWebView);
			AddSubview(_webViewLoadingSpinner);

			// The spinner is centered on the web view, and the web view fills this view edge to
			// edge.
			AddConstraints(_webViewLoadingSpinner.CenteredOn(_photoWebView));
			AddConstraints(_photoWebView.FillingView(this));

			_webViewLoadingSpinner.StartAnimation(null);

			ApplyMask();
		}

		/// <summary>
		/// Any existing overlay is removed and disposed before a new one is added, so repeated
		/// calls leave exactly one overlay above the other subviews.
		/// </summary>
		protected void ApplyMask()
		{
			if (_maskOverlayView != null)
			{
				_maskOverlayView.RemoveFromSuperview();
				_maskOverlayView.Dispose();
				_maskOverlayView = null;
			}

			_maskOverlayView = new MaskOverlayView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				AlphaValue = 0
			};
			AddSubview(_maskOverlayView);
			AddConstraints(_maskOverlayView.FillingView(this));
		}

		/// <summary>
		/// Does nothing until AddViews has created the spinner.
		/// </summary>
		public void ToggleSpinner(bool enable)
		{
			if (enable)
				_webViewLoadingSpinner?.StartAnimation(null);
			else
				_webViewLoadingSpinner?.StopAnimation(null);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_photoWebView?.Dispose();
				_webViewLoadingSpinner?.Dispose();
				_maskOverlayView?.Dispose();
			}

			// These are cleared whether or not disposing is true, so no later call reaches the
			// released native objects.
			_photoWebView = null;
			_webViewLoadingSpinner = null;
			_maskOverlayView = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Transparent top view. Its mouse-down and mouse-up handlers do not call base, so clicks
		/// delivered here are not passed on.
		/// </summary>
		private sealed class MaskOverlayView : NSView
		{
			private NSTrackingArea _trackingArea;

			/// <summary>
			/// The tracking area is rebuilt each time AppKit asks, so it always matches the current
			/// Bounds after a resize.
			/// </summary>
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

			public override void MouseDown(NSEvent theEvent)
			{
				if (theEvent == null)
					throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
			}

			public override void MouseUp(NSEvent theEvent)
			{
				if (theEvent == null)
					throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");
			}

			public override void MouseEntered(NSEvent theEvent)
			{
				if (theEvent == null)
					throw new ArgumentNullException("theEvent", "[NullGuard] theEvent is null.");

				// Sets the arrow cursor over the whole overlay when the pointer enters.
				AddCursorRect(Bounds, NSCursor.ArrowCursor);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
					_trackingArea?.Dispose();

				_trackingArea = null;
				base.Dispose(disposing);
			}
		}
	}
}
