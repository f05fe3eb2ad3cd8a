/*
 * Factory for the collection view item that shows a This Day photo card, with the identifier
 * string for that item kind.
 */
using AppKit;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayPhotoCollectionViewItems
    {
        public const string ThisDayPhotoCardIdentifier = "ThisDayPhotoCardIdentifier";

        public static NSCollectionViewItem GenerateItem()
        {
            // Returns a new ThisDayPhotoCardItem on each call.
            return new ThisDayPhotoCardItem() ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSCollectionViewItem Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay.ThisDayPhotoCollectionViewItems::GenerateItem()' is null.");
        }
    }
}
