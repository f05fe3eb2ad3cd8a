using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.Services.MenuBar
{
    /// <summary>
    /// Content of the balloon shown under the menu bar icon: an icon, a bold title and a message.
    /// After timeout milliseconds it posts ClosePopoverCalloutEvent so the popover closes itself.
    /// </summary>
    public class AppIconCalloutView : NSView
    {
        public AppIconCalloutView(string title, string message, int timeout, NSImage icon)
            : base(new CGRect(0, 0, 320, 80))
        {
            var iconView = new NSImageView(new CGRect(12, 16, 48, 48)) { Image = icon };
            var titleLabel = Label(title, NSFont.BoldSystemFontOfSize(13), new CGRect(72, 48, 236, 20));
            var messageLabel = Label(message, NSFont.SystemFontOfSize(12), new CGRect(72, 8, 236, 38));
            AddSubview(iconView);
            AddSubview(titleLabel);
            AddSubview(messageLabel);

            Task.Delay(timeout).ContinueWith(_ => BeginInvokeOnMainThread(() =>
                NSNotificationCenter.DefaultCenter.PostNotificationName(Constants.ClosePopoverCalloutEvent, this)));
        }

        private static NSTextField Label(string text, NSFont font, CGRect frame)
        {
            return new NSTextField(frame)
            {
                StringValue = text,
                Font = font,
                Editable = false,
                Selectable = false,
                Bordered = false,
                DrawsBackground = false
            };
        }
    }
}
