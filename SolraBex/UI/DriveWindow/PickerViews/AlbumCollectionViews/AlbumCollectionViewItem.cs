/*
 * Collection view item whose view is a freshly created AlbumView; Identifier returns the class
 * name.
 */
using System;

using AppKit;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews
{
    public class AlbumCollectionViewItem : NSCollectionViewItem
    {
        #region Constructors

        public AlbumCollectionViewItem()
        {
        }

        public AlbumCollectionViewItem(IntPtr handle)
            : base(handle)
        {
        }

        #endregion Constructors

        public override string Identifier => nameof(AlbumCollectionViewItem);

        public override void LoadView()
        {
            // Avoids replacing a view that is already loaded.
            if (ViewLoaded)
            {
                return;
            }

            View = new AlbumView();
        }
    }
}
