using System;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.WindowControls
{
    /// <summary>
    /// A window controller whose window has a transparent title bar in the app's colours; the
    /// window exists from construction, so the properties can be set in any order.
    /// </summary>
    public class DriveThemedWindowController : NSWindowController
    {
        public DriveThemedWindowController()
        {
            Window = new NSWindow
            {
                TitlebarAppearsTransparent = true
            };
        }

        public DriveThemedWindowController(IntPtr handle) : base(handle)
        {
        }

        public string Title
        {
            get => Window.Title;
            set => Window.Title = value ?? string.Empty;
        }

        public NSColor TitleColor { get; set; }

        public NSColor WindowBackgroundColor
        {
            get => Window.BackgroundColor;
            set => Window.BackgroundColor = value;
        }

        public NSWindowStyle WindowStyle
        {
            get => Window.StyleMask;
            set => Window.StyleMask = value;
        }

        public CGRect WindowFrame
        {
            get => Window.Frame;
            set => Window.SetFrame(value, true);
        }
    }
}
