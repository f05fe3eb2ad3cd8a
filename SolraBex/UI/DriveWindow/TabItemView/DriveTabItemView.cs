/*
 * Content view for a drive tab: it resizes with its superview in both directions, unregisters any
 * dragged types, and paints the tab content background colour.
 */
using CoreGraphics;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView
{
    public class DriveTabItemView : XibLessView
    {
        public DriveTabItemView() : base()
        {
        }

        public DriveTabItemView(CGRect frame) : base(frame)
        {
        }

        protected override void Initialize()
        {
            AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

            UnregisterDraggedTypes();

            this.SetBackgroundColor(UIExtensions.TabContentBackgroundColor);
        }
    }
}
