/*
 * Decides from the file extension alone whether a URL names an image, and can also try to load it.
 */
using System;
using Amazon.CloudDrive;
using MobileCoreServices;
using JetBrains.Annotations;

namespace Foundation
{
    public static class NSUrlExtensions
    {
        public static bool IsImage(this NSUrl url)
        {
            if(url == null)
            {
                throw new ArgumentNullException("url", "[NullGuard] url is null.");
            }

            // The extension maps to its preferred uniform type identifier, which counts as an
            // image if it conforms to the public image type. The file is never read.
            var imageType = UTType.CreatePreferredIdentifier(UTType.TagClassFilenameExtension.ToString(), url.PathExtension, null);
            return UTType.ConformsTo(imageType, (string)UTType.Image);
        }

        public static bool IsImage(this NSUrl url, [CanBeNull] out AppKit.NSImage image)
        {
            if(url == null)
            {
                throw new ArgumentNullException("url", "[NullGuard] url is null.");
            }

            image = null;

            if(url.IsImage())
            {
                try
                {
                    image = new AppKit.NSImage(url);
                    return true;
                }
                catch(Exception e)
                {
                    // A load failure is only logged at debug level, and the method then returns
                    // false with image left null.
                    App.Logger.Debug(e, "Failed to create image from url {0}", url);
                }
            }

            return false;
        }
    }
}
