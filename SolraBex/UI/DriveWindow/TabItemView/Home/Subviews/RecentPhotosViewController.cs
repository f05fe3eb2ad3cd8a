/*
 * Hosts the home tab's recent-photos view. LoadView creates the view from the recent uploads view
 * model and runs ViewDidLoad at once, which registers the single photo item class under its
 * identifier before base setup. Dispose releases the view.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    using System;
    using AppKit;
    using Amazon.CloudDrive.UI.DriveWindow.HomeTab;

    public class RecentPhotosViewController : NSViewController
    {
        readonly RecentUploadsViewModel _recentUploadsViewModel;

        public RecentPhotosViewController(RecentUploadsViewModel recentUploadsViewModel)
        {
            this._recentUploadsViewModel = recentUploadsViewModel ?? throw new ArgumentNullException(nameof(recentUploadsViewModel));
        }

        /// <summary>
        /// Typed access to base.View; it yields null when the view is some other type.
        /// </summary>
        public new RecentPhotosView View => base.View as RecentPhotosView;

        public override void LoadView()
        {
            base.View = new RecentPhotosView(this._recentUploadsViewModel);
            this.ViewDidLoad();
        }

        /// <summary>
        /// The item class must be registered before the view requests items under the identifier
        /// "PhotoViewIdentifier".
        /// </summary>
        public override void ViewDidLoad()
        {
            //Registering Collection View Cells
            this.View.RegisterClassForItem(typeof(RecentPhotoViewItem), "PhotoViewIdentifier");

            base.ViewDidLoad();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
