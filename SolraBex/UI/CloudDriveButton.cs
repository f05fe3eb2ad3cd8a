using System;
using AppKit;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// The app's standard push button (checkboxes set their own button type).
    /// </summary>
    public class CloudDriveButton : NSButton
    {
        public CloudDriveButton()
        {
            BezelStyle = NSBezelStyle.Rounded;
        }

        public CloudDriveButton(IntPtr handle) : base(handle)
        {
        }
    }
}
