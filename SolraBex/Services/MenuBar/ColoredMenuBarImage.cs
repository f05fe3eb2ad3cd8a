using System;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services.MenuBar
{
    /// <summary>
    /// Returns a light or a dark image depending on whether the system is in dark mode.
    /// This class provides an <see cref="IMenuBarImage"/> wrapper so we
    /// can lazily initialize these images for use in menu bars.
    /// </summary>
    public sealed class ColoredMenuBarImage : IMenuBarImage
    {
        readonly Lazy<NSImage> _lightImageLazy;
        readonly Lazy<NSImage> _darkImageLazy;

        public ColoredMenuBarImage(
            string lightImageName,
            string darkImageName)
        {
            if (lightImageName == null)
            {
                throw new ArgumentNullException(nameof(lightImageName), "[NullGuard] lightImageName is null.");
            }

            if (darkImageName == null)
            {
                throw new ArgumentNullException(nameof(darkImageName), "[NullGuard] darkImageName is null.");
            }

            _lightImageLazy = new Lazy<NSImage>(() => NSImage.ImageNamed(lightImageName));
            _darkImageLazy = new Lazy<NSImage>(() => NSImage.ImageNamed(darkImageName));
        }

        /// <summary>
        /// Dark mode is checked on every call, so calling this again after a theme change returns
        /// the other image.
        /// </summary>
        public NSImage GetImage()
        {
            // Each image loads on first use; a missing asset throws only when that mode is
            // actually asked for.
            return (UIExtensions.IsDarkMode()
                ? _darkImageLazy
                : _lightImageLazy).Value
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSImage Amazon.CloudDrive.Services.MenuBar.ColoredMenuBarImage::GetImage()' is null.");
        }
    }
}
