/*
 * Abstract receiver for the mouse entered and exited events that CustomCursorButton forwards from
 * its tracking area.
 */
using AppKit;

using Foundation;

namespace Amazon.CloudDrive.Controls
{
    public abstract class ViewTrackingAreaDelegate : NSObject
    {
        protected ViewTrackingAreaDelegate() { }

        public abstract void OnMouseEntered(NSEvent mouseEvent);

        public abstract void OnMouseExited(NSEvent mouseEvent);
    }
}
