/*
 * Builds a story card on top of the generic DelightersCardView base. AddOrRefreshViews sets a
 * cover photo scaled to CardSize with a mask applied, then adds a 50-point play icon in the centre
 * and a subtitle and upper-cased title near the bottom-left. It creates new subviews and
 * constraint arrays on every call. CleanUp is what removes those constraints and subviews and
 * disposes the cover image, and Dispose(true) runs CleanUp.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters
{
	public class StoryCardView : DelightersCardView<StoryInfo>
	{
		public StoryCardView()
		{
			Identifier = "StoryCardView";
		}

		#region NSView Overrides

		/// <summary>
		/// Constraints are removed before their views are taken out of the hierarchy. Each step is
		/// null-checked, so CleanUp can run even if AddOrRefreshViews never did.
		/// </summary>
		protected override void CleanUp()
		{
			if (_playIconViewConstraints != null)
			{
				RemoveConstraints(_playIconViewConstraints);
			}

			if (_overlayTextViewConstraints != null)
			{
				RemoveConstraints(_overlayTextViewConstraints);
			}

			_coverPhoto?.Dispose();
			_coverPhoto = null;
			
			_playIconView?.RemoveFromSuperview();
			_playIconView?.Dispose();
			_playIconView = null;

			_storySubtitleTextView?.RemoveFromSuperview();
			_storySubtitleTextView?.Dispose();
			_storySubtitleTextView = null;

			_storyTitleTextView?.RemoveFromSuperview();
			_storyTitleTextView?.Dispose();
			_storyTitleTextView = null;
		}
		
		#endregion NSView Overrides
		
		#region DelightersCardView Overrides

		protected override void AddOrRefreshViews(StoryInfo cardViewModel)
		{
			// A null or empty ThumbnailPath leaves Image and _coverPhoto as they were, and only
			// the overlay views are rebuilt.
			if (!string.IsNullOrEmpty(cardViewModel.ThumbnailPath))
			{
				_coverPhoto?.Dispose();
				_coverPhoto = new NSImage(cardViewModel.ThumbnailPath);
				// Resize scales the image to the base class's CardSize. ApplyMask is called only
				// after the resized image has been assigned to Image.
				_coverPhoto = _coverPhoto.Resize(CardSize);
				Image = _coverPhoto;
				ApplyMask();
			}
			
			_playIconView = new NSImageView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_playIconView",
				ImageScaling = NSImageScale.ProportionallyDown,
				Image = PlayIcon
			};
			AddSubview(_playIconView);

			// A multiplier of 1 with no second item and constant 50 gives a fixed 50×50-point
			// icon, centred on both axes of the card.
			_playIconViewConstraints = new[]
			{
				NSLayoutConstraint.Create(_playIconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,   null, NSLayoutAttribute.NoAttribute, 1f, 50f),
				NSLayoutConstraint.Create(_playIconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal,  null, NSLayoutAttribute.NoAttribute, 1f, 50),
				NSLayoutConstraint.Create(_playIconView, NSLayoutAttribute.CenterX,   NSLayoutRelation.Equal,  this, NSLayoutAttribute.CenterX, 1f,          0f),
				NSLayoutConstraint.Create(_playIconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,  this, NSLayoutAttribute.CenterY, 1f,        0f),
			};
			AddConstraints(_playIconViewConstraints);


			_storySubtitleTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				BackgroundColor = NSColor.Clear,
				Bordered = false,
				Editable = false,
				Selectable = false,
				Alignment = NSTextAlignment.Left,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TextColor = UIExtensions.SecondaryButtonTextColor,
				Font = NSFont.BoldSystemFontOfSize(12f),
				Identifier = "_storySubtitleTextView",
				StringValue = cardViewModel.Subtitle
			};
			
			// ToUpperInvariant upper-cases without locale rules, so "My Trip" always shows as "MY
			// TRIP". The tooltip carries the same text, so a title truncated in the middle can
			// still be read in full.
			_storyTitleTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false, 
				BackgroundColor = NSColor.Clear, 
				Bordered = false, 
				Editable = false, 
				Selectable = false, 
				Alignment = NSTextAlignment.Left, 
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TextColor = UIExtensions.SecondaryButtonTextColor, 
				Font = NSFont.BoldSystemFontOfSize(28f),
				Identifier = "_storyTitleTextView",
				StringValue = cardViewModel.Name.ToUpperInvariant()
			};
			// Priority 1 lets the 11-point side insets win over the title's intrinsic width. A
			// long title is then truncated in the middle instead of pushing past the card's edges.
			_storyTitleTextView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);
			_storyTitleTextView.ToolTip = cardViewModel.Name.ToUpperInvariant();

			AddSubview(_storySubtitleTextView);
			AddSubview(_storyTitleTextView);

			// The title sits 11 points in from each side and 10 points above the bottom. The
			// subtitle shares the title's leading edge, and its bottom is the title's top plus 2
			// points, so the two frames overlap by 2 points.
			_overlayTextViewConstraints = new []
			{
				NSLayoutConstraint.Create(_storyTitleTextView, NSLayoutAttribute.Trailing,  NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, -11f),
				NSLayoutConstraint.Create(_storyTitleTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 11f),
				NSLayoutConstraint.Create(_storyTitleTextView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f, -10f),
				NSLayoutConstraint.Create(_storySubtitleTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _storyTitleTextView, NSLayoutAttribute.Leading, 1f, 0f),
				NSLayoutConstraint.Create(_storySubtitleTextView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _storyTitleTextView, NSLayoutAttribute.Top, 1f, 2f),
			};

			AddConstraints(_overlayTextViewConstraints);
		}

		#endregion DelightersCardView Overrides
		
		#region IDisposable Support
		
		/// <summary>
		/// CleanUp runs only on the managed (disposing) path, while base.Dispose runs on both
		/// paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
			
			base.Dispose(disposing);
		}
		
		#endregion IDisposable Support
		
		#region Variables

		/// <summary>
		/// The arrays are kept so that CleanUp removes exactly the constraints this view added.
		/// </summary>
		private NSLayoutConstraint[] _playIconViewConstraints;
		private NSLayoutConstraint[] _overlayTextViewConstraints;
		
		#region UI
		
		private NSImage _coverPhoto;
		private NSImageView _playIconView;
		private NSTextField _storySubtitleTextView;
		private NSTextField _storyTitleTextView;

		/// <summary>
		/// The icon is static, so every StoryCardView shares one image. CleanUp disposes only the
		/// image view, never this image.
		/// </summary>
		private static NSImage PlayIcon = NSImage.ImageNamed("play-button-white52");

		#endregion UI
		
		#endregion Variables
	}
}
