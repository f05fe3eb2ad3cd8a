/*
 * Supplies an AppKit NSImage for the menu bar.
 */
using AppKit;
using Serilog;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public interface IMenuBarImage
    {
        NSImage GetImage();
    }
}
