using System;
using AppKit;

namespace Amazon.CloudDrive.Services.MenuBar
{
    /// <summary>
    /// Returns an image whose color changes based on the current <see cref="NSAppearance"/>.
    /// As the color comes from xcassets, we cannot directly replace it with white like
    /// we can for source images. Instead an extension method on <see cref="NSImage"/> is used to
    /// enable this feature and this class provides an <see cref="IMenuBarImage"/> wrapper so we
    /// can lazily initialize these images for use in menu bars.
    /// </summary>
    public sealed class TemplatedMenuBarImage : IMenuBarImage
    {
        private readonly Lazy<NSImage> _imageLazy;

        public TemplatedMenuBarImage(
            string imageName)
        {
            if (imageName == null)
            {
                throw new ArgumentNullException(nameof(imageName), "[NullGuard] imageName is null.");
            }

            // Lazy defaults to thread-safe initialization, so the image is loaded only once even
            // when used from several threads.
            _imageLazy = new Lazy<NSImage>(() => AppKit.NSImageExtensions.TemplateImageNamed(imageName));
        }

        public NSImage GetImage()
        {
            // A missing asset gives null, which throws here on every call because Lazy caches the
            // null.
            return _imageLazy.Value 
                ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSImage Amazon.CloudDrive.Services.MenuBar.TemplatedMenuBarImage::GetImage()' is null.");
        }
    }
}
