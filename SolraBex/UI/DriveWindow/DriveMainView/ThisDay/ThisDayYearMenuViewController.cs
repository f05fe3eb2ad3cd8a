/*
 * Creates the year menu view for the shared view model and registers ThisDayYearMenuViewItem under
 * the identifier that the menu's data source passes to MakeItem.
 */
using System;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayYearMenuViewController : NSViewController
    {
        private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

        public ThisDayYearMenuViewController([NullGuard.NotNull] ThisDayPhotoViewModel thisDayPhotoViewModel)
        {
            this._thisDayPhotoViewModel = thisDayPhotoViewModel ?? throw new ArgumentNullException(nameof(thisDayPhotoViewModel));
        }

        public new ThisDayYearMenuView View => base.View as ThisDayYearMenuView;

        public override void LoadView()
        {
            base.View = new ThisDayYearMenuView(_thisDayPhotoViewModel);
            // ViewDidLoad is called here directly, after the view exists, so the registration in
            // it has a view to act on.
            ViewDidLoad();
        }

        public override void ViewDidLoad()
        {

            View.RegisterClassForItem(typeof(ThisDayYearMenuViewItem), ThisDayYearMenuViewItems.ThisDayYearMenuItemIdentifier);

            base.ViewDidLoad();
        }
    

       protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The owned menu view is released only on an explicit dispose.
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
