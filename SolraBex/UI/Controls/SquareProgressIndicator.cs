/*
 * A flat progress bar that replaces the standard drawing with two rectangles of BarHeight,
 * vertically centred: a full-width background and a fill whose width is the fraction DoubleValue /
 * MaxValue of the bounds. Setting either colour requests a redraw of the whole bounds.
 */
using System;
using AppKit;
using CoreGraphics;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls {
	[Register("SquareProgressIndicator")]
	public class SquareProgressIndicator : NSProgressIndicator {

		NSColor _progressColor = UIExtensions.CloudDriveBlue;
		NSColor _backgroundColor = UIExtensions.BackupProgressBackground;
		public double BarHeight { get; set; } = 4;

		public SquareProgressIndicator() {
		}

		public SquareProgressIndicator(IntPtr handle) : base(handle) {
		}

		public NSColor ProgressColor {
			get { return _progressColor; }
			set {
				_progressColor = value;
				SetNeedsDisplayInRect(Bounds);
			}
		}

		public NSColor BackgroundColor {
			get { return _backgroundColor; }
			set {
				_backgroundColor = value;
				SetNeedsDisplayInRect(Bounds);
			}
		}

		/// <summary>
		/// A width of -1 means no intrinsic width, so constraints set the width while the height
		/// stays BarHeight.
		/// </summary>
		public override CGSize IntrinsicContentSize => new CGSize(-1, BarHeight);

		public override void DrawRect(CGRect dirtyRect) {
			// Centres the bar when the view is taller than BarHeight.
			var y = (Bounds.Height - BarHeight) / 2;

			BackgroundColor.Set();
			var background = NSBezierPath.FromRect(new CGRect(Bounds.Left, y, Bounds.Width, BarHeight));
			background.Fill();

			// This uses Bounds and not dirtyRect, so a partial redraw keeps the fill scaled to the
			// full width. A MaxValue of 0 makes the ratio infinite or NaN.
			var progressWidth = Bounds.Width * (DoubleValue / MaxValue);
			ProgressColor.Set();
			var progress = NSBezierPath.FromRect(new CGRect(Bounds.Left, y, progressWidth, BarHeight));
			progress.Fill();
		}
	}
}
