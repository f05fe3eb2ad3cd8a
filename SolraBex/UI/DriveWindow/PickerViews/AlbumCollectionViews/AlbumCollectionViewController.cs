/*
 * Hosts the album grid. It creates an AlbumCollectionView for the given picker view model as its
 * view, registers the AlbumCollectionViewItem class under the grid's reuse identifier, and
 * disposes the view when it is disposed itself.
 */
using System;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.AlbumPicker;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews
{
    public class AlbumCollectionViewController : NSViewController
    {
        private readonly AlbumPickerViewModel _albumPickerViewModel;

        public AlbumCollectionViewController(AlbumPickerViewModel albumPickerViewModel)
        {
            _albumPickerViewModel = albumPickerViewModel ?? throw new ArgumentNullException(nameof(albumPickerViewModel));
        }
        
        /// <summary>
        /// Hides the base View with a typed property, which is null when the view is not an
        /// AlbumCollectionView.
        /// </summary>
        public new AlbumCollectionView View => base.View as AlbumCollectionView;

        public override void LoadView()
        {
            base.View = new AlbumCollectionView(_albumPickerViewModel);
            ViewDidLoad();
        }

        public override void ViewDidLoad()
        {
            // This registration must happen before the data source's MakeItem asks for this
            // identifier.
            View.RegisterClassForItem(typeof(AlbumCollectionViewItem), AlbumCollectionView.AlbumCollectionViewItemIdentifier);
            base.ViewDidLoad();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
