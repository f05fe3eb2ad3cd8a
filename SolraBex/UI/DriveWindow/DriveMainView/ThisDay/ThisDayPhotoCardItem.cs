/*
 * Represents one photo card in a collection view. When the card is selected, it highlights its
 * view, runs the view model's OpenThumbnail command for the photo at the card's PhotoIndex in the
 * selected year, and pushes values to the previous/next photo toggles. The view model is a static
 * field that ThisDayPhotoCollectionView.Initialize assigns, so every card uses whichever model was
 * assigned last, and it must be set before any card is selected.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public sealed class ThisDayPhotoCardItem : NSCollectionViewItem
    {
        public static ThisDayPhotoViewModel thisDayPhotoViewModel;

        #region Constructors

        public ThisDayPhotoCardItem()
        {
        }

        // Called when created from unmanaged code
        public ThisDayPhotoCardItem(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Must match the identifier the collection view's data source passes to MakeItem.
        /// </summary>
        public override string Identifier => "ThisDayPhotoCardIdentifier";
        #endregion

        //strongly typed view accessor
        public ThisDayPhotoCardView View { get; private set; }

        /// <summary>
        /// Builds the view in code rather than from a nib; the ViewLoaded guard keeps a second call
        /// from replacing an existing view.
        /// </summary>
        public override void LoadView()
        {
            if (ViewLoaded)
            {
                return;
            }

            // Assigns the new view to both base.View and the strongly typed View, so View is
            // non-null once this has run.
            View = (ThisDayPhotoCardView) (base.View = new ThisDayPhotoCardView());
            ViewDidLoad();
        }

        public override bool Selected
        {
            get => base.Selected;
            set
            {
                base.Selected = value;
                if (value)
                {
                    View.AddHighLightSelected();
                    thisDayPhotoViewModel.OpenThumbnail.Execute(
                       thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[thisDayPhotoViewModel.SelectedYearIndex].PhotoCollection[View.PhotoIndex]);

                    // Both toggles are pushed false first, then true only at the ends. For a
                    // collection of 5, index 0 pushes previous true and index 4 pushes next true.
                    // With a single photo, both end up true.
                    thisDayPhotoViewModel.TogglePreviousPhotoButton.OnNext(false);
                    thisDayPhotoViewModel.ToggleNextPhotoButton.OnNext(false);

                    if (View.PhotoIndex == 0)
                    {
                        thisDayPhotoViewModel.TogglePreviousPhotoButton.OnNext(true);
                    }

                    if (View.PhotoIndex == thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[thisDayPhotoViewModel.SelectedYearIndex].PhotoCollection.Count - 1)
                    {
                        thisDayPhotoViewModel.ToggleNextPhotoButton.OnNext(true);
                    }
                }
                else
                {
                    // Deselection only removes the highlight and pushes nothing to the toggles.
                    View.RemoveHighLightSelected();
                }
            }
        }
    }
}
