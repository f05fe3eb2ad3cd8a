/*
 * Defines the item used for each year in the menu. ThisDayYearMenuViewItems supplies the shared
 * reuse identifier and a fallback factory for items. ThisDayYearMenuViewItem shows a
 * ThisDayYearMenuButton and turns a selection change into a highlight and a collection switch on
 * the shared view model.
 */
using System;
using Foundation;
using AppKit;
using ReactiveUI;
using CoreGraphics;

using Amazon.CloudDrive.Helpers;
using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayYearMenuViewItems
    {
        public const string ThisDayYearMenuItemIdentifier = "ThisDayYearMenuItemIdentifier";

        public static NSCollectionViewItem GenerateItem()
        {
            return new ThisDayYearMenuViewItem() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSCollectionViewItem Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay.ThisDayYearMenuViewItems::GenerateItem()' is null.");
        }
    }

    public sealed class ThisDayYearMenuViewItem : NSCollectionViewItem
    {
        /// <summary>
        /// Static and shared by all year items; ThisDayYearMenuView assigns it before any item is
        /// created.
        /// </summary>
        public static ThisDayPhotoViewModel thisDayPhotoViewModel;

        public ThisDayYearMenuViewItem() : base() { }

        public ThisDayYearMenuViewItem(IntPtr handle) : base(handle) { }

        public override string Identifier => ThisDayYearMenuViewItems.ThisDayYearMenuItemIdentifier;

        public override void LoadView()
        {
            // Guards against building a second button for an item whose view already exists.
            if (ViewLoaded)
                return;

            base.View = new ThisDayYearMenuButton();
            // Keeps a typed reference to the button so the selection setter can reach the
            // highlight methods and YearIndex.
            View = base.View as ThisDayYearMenuButton;

            ViewDidLoad();
        }

        public override bool Selected
        {
            get { return base.Selected; }
            set
            {
                base.Selected = value;
                // Selecting highlights the year and switches the photo collection to its index,
                // while deselecting only restores the plain style.
                if (value)
                {
                    View.AddHighLightSelected();
                    thisDayPhotoViewModel.SwitchCollectionCommand.Execute(View.YearIndex);
                }
                else View.RemoveHighLightSelected();
            }
        }

        public new ThisDayYearMenuButton View { get; private set; }
    }
}
