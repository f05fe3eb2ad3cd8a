/*
 * Shows a card of photos from this day. When the view model carries photo metadata, a randomized
 * thumbnail is center-cropped to the card size, set as the image and dimmed with the base mask. A
 * text overlay built from the view model is always centered on top. CleanUp removes what
 * AddOrRefreshViews adds, so each Refresh starts from a bare card.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters
{
    using System.Linq;
    using AppKit;
    using Amazon.CloudDrive.Services.Photos.Model;
    using Amazon.CloudDrive.UI.StatusPopup.Views;
    using Amazon.CloudDrive.UI.Utilities;

    public class ThisDayCardView : DelightersCardView<ThisDayInfo>
    {
        NSImage _coverPhoto;
        NSLayoutConstraint[] _overlayTextViewConstraints;
        ThisDayOverlayTextView _thisDayOverlayTextView;

        public ThisDayCardView()
        {
            this.Identifier = "ThisDayCardView";
        }

        /// <summary>
        /// Removes the centering constraints, then disposes the cover image and the detached
        /// overlay view; the fields are nulled so that repeated calls do not dispose them twice.
        /// </summary>
        protected override void CleanUp()
        {
            if (this._overlayTextViewConstraints != null)
            {
                this.RemoveConstraints(this._overlayTextViewConstraints);
            }

            this._coverPhoto?.Dispose();
            this._coverPhoto = null;

            this._thisDayOverlayTextView?.RemoveFromSuperview();
            this._thisDayOverlayTextView?.Dispose();
            this._thisDayOverlayTextView = null;
        }

        protected override void AddOrRefreshViews(ThisDayInfo cardViewModel)
        {
            if (cardViewModel.PhotoMetadatas.Any())
            {
                this._coverPhoto?.Dispose();
                // CardSize is already set by Refresh, so the crop matches the card; with no
                // metadata, neither an image nor a mask is set here.
                this._coverPhoto = new NSImage(cardViewModel.RandomizedThisDayThumbnail);
                this._coverPhoto = this._coverPhoto.CenterCrop(this.CardSize);
                this.Image = this._coverPhoto;

                this.ApplyMask();
            }

            // Only the two centers are constrained; no width or height is set for the overlay
            // here.
            this._thisDayOverlayTextView = new ThisDayOverlayTextView(cardViewModel);
            this.AddSubview(this._thisDayOverlayTextView);
            this._overlayTextViewConstraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(this._thisDayOverlayTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(this._thisDayOverlayTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
            };

            this.AddConstraints(this._overlayTextViewConstraints);
        }

        /// <summary>
        /// CleanUp runs before base disposal, so the overlay and cover image are released together
        /// with the card.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }

            base.Dispose(disposing);
        }
    }
}
