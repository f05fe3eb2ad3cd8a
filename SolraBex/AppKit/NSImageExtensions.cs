/*
 * Builds and transforms NSImage objects. It loads a template image by name, creates an image from
 * a file path with exceptions swallowed and the cross-thread check paused on background threads,
 * inverts colours through a Core Image filter, and draws a small thumbnail. ThumbnailSize sets the
 * canvas that GetThumbnailImage draws into.
 */
using System;
using AppKit;
using AVFoundation;
using CoreGraphics;
using CoreImage;
using Foundation;
using JetBrains.Annotations;

namespace AppKit
{
    public static class NSImageExtensions
    {
        public static CGSize ThumbnailSize
        {
            // A new 32 by 32 point size is created on each call.
            get { return new CGSize(32, 32); }
        }

        public static NSImage TemplateImageNamed(string fileName)
        {
            if(fileName == null)
            {
                throw new ArgumentNullException("fileName", "[NullGuard] fileName is null.");
            }

            var image = NSImage.ImageNamed(fileName);
            // AppKit treats template images as masks and tints them to match their context.
            image.Template = true;

            return image ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSImage AppKit.NSImageExtensions::TemplateImageNamed(System.String)' is null.");
        }

        [CanBeNull]
        public static NSImage CreateImageIgnoringXamarinAssertions(string filename)
        {
            if(filename == null)
            {
                throw new ArgumentNullException("filename", "[NullGuard] filename is null.");
            }

            // Stays null when the constructor throws, because the catch discards the exception, so
            // callers get null instead of an error.
            NSImage image = null;

            try
            {
                // Disable the ObjC thread check while creating the image off the main thread.
                if(!NSThread.IsMain)
                {
                    // CheckForIllegalCrossThreadCalls is a static, process-wide flag. It is
                    // cleared only off the main thread, and the finally block turns it back on
                    // under the same test.
                    NSApplication.CheckForIllegalCrossThreadCalls = false;
                }

                image = new NSImage(filename);
            }
            catch(Exception)
            {
            }
            finally
            {
                if(!NSThread.IsMain)
                {
                    NSApplication.CheckForIllegalCrossThreadCalls = true;
                }
            }

            return image;
        }

        public static NSImage InvertImage(this NSImage image)
        {
            if(image == null)
            {
                throw new ArgumentNullException("image", "[NullGuard] image is null.");
            }

            // Create a ciimage filter using our image's CG backing
            var filter = new CIColorInvert();
            // The CGImage is converted explicitly to a CIImage so it can be the filter's input.
            filter.Image = (CIImage)image.CGImage;

            var outputImage = filter.OutputImage;

            // wrap it in a nsciimagerep
            var imageRep = NSCIImageRep.FromCIImage(outputImage);

            // create a ns image on top of it
            var retVal = new NSImage(image.Size);
            // The result has the source's size and holds only the Core Image representation of the
            // inverted output.
            retVal.AddRepresentation(imageRep);

            return retVal ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSImage AppKit.NSImageExtensions::InvertImage(AppKit.NSImage)' is null.");
        }

        public static NSImage GetThumbnailImage(this NSImage image)
        {
            if(image == null)
            {
                throw new ArgumentNullException("image", "[NullGuard] image is null.");
            }

            var originalRect = new CGRect(CGPoint.Empty, image.Size);
            NSImage thumbnailImage = new NSImage(NSImageExtensions.ThumbnailSize);

            // LockFocus makes the thumbnail the current drawing target, so DrawInRect paints into
            // it until UnlockFocus.
            thumbnailImage.LockFocus();

            // The whole source rect is drawn into the 32 by 32 bounds as adjusted by
            // WithAspectRatio with the source size, using Copy at full opacity (fraction 1).
            image.DrawInRect(new CGRect(CGPoint.Empty, thumbnailImage.Size).WithAspectRatio(image.Size),
                originalRect,
                NSCompositingOperation.Copy,
                1);

            thumbnailImage.UnlockFocus();

            return thumbnailImage ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSImage AppKit.NSImageExtensions::GetThumbnailImage(AppKit.NSImage)' is null.");
        }
    }
}
