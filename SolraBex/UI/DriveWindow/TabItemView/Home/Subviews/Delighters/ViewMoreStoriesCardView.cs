/*
 * Builds the final "view all stories" card on the same generic base as the story card.
 * AddOrRefreshViews sets a cover image that is resized to CardSize and then blurred, and centres a
 * 24-point localized label over it. CleanUp removes the label's constraints and the label and
 * disposes the image, and Dispose(true) calls CleanUp.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters
{
	public class ViewMoreStoriesCardView : DelightersCardView<StoryInfo>
	{	
		public ViewMoreStoriesCardView()
		{
			Identifier = "ViewMoreStoriesCardView";
		}

		#region DelightersCardView Overrides

		protected override void AddOrRefreshViews(StoryInfo cardViewModel)
		{
			// An empty path keeps the previous image. Unlike the story card, this card does not
			// call ApplyMask.
			if (!string.IsNullOrEmpty(cardViewModel.ThumbnailPath))
			{
				_coverPhoto?.Dispose();
				_coverPhoto = new NSImage(cardViewModel.ThumbnailPath);
				// The image is resized to CardSize first, and Blurrify is applied to the resized
				// copy with 8f.
				_coverPhoto = _coverPhoto.Resize(CardSize).Blurrify(8f);
				Image = _coverPhoto;
			}
				
			_viewAllTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false, 
				BackgroundColor = NSColor.Clear, 
				Bordered = false, 
				Editable = false, 
				Selectable = false, 
				Alignment = NSTextAlignment.Center, 
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TextColor = UIExtensions.SecondaryButtonTextColor, 
				Font = NSFont.BoldSystemFontOfSize(24f),
				Identifier = "_viewAllTextView",
				StringValue = Strings.clouddrive_desktop_hometab_viewallstories
			};
			// Low horizontal compression resistance lets the side insets win, so a long localized
			// label is truncated in the middle instead of widening the card.
			_viewAllTextView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);
			AddSubview(_viewAllTextView);

			// The label is centred and also pinned 11 points from each side, so its width is the
			// card width minus 22; for example, a 200-point card gives a 178-point label. Centre
			// alignment keeps the text in the middle of that width.
			_viewAllTextConstraints = new []
			{
				NSLayoutConstraint.Create(_viewAllTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1f, 0f),				
				NSLayoutConstraint.Create(_viewAllTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1f, 0f),
				NSLayoutConstraint.Create(_viewAllTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 11f),
				NSLayoutConstraint.Create(_viewAllTextView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1f, -11f)
			};

			AddConstraints(_viewAllTextConstraints);
		}

		/// <summary>
		/// Constraints are removed before the label is taken out of the hierarchy, and the null
		/// checks let this run even if AddOrRefreshViews never did.
		/// </summary>
		protected override void CleanUp()
		{
			if (_viewAllTextConstraints != null)
			{
				RemoveConstraints(_viewAllTextConstraints);
			}
			
			_coverPhoto?.Dispose();
			_coverPhoto = null;			
						
			_viewAllTextView?.RemoveFromSuperview();
			_viewAllTextView?.Dispose();
			_viewAllTextView = null;

		}
		
		#endregion DelightersCardView Overrides
		
		#region IDisposable Support
		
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

		private NSLayoutConstraint[] _viewAllTextConstraints;

		private NSImage _coverPhoto;
		private NSTextField _viewAllTextView;
		
		#endregion Variables
	}	
}
