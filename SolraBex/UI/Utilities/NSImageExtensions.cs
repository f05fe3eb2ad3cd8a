/*
 * Image helpers that each build a new NSImage from an existing one: a centre crop to a target
 * size, a resize through the best-matching representation, and a Gaussian blur through Core Image.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Utilities
{
	public static class NSImageExtensions
    {
        public static NSImage CenterCrop([NotNull] this NSImage originalImage, CGSize newSize)
        {
            if (originalImage == null)
            {
                throw new ArgumentNullException(nameof(originalImage));
            }

            // Center crop
            var scale = Math.Floor(Math.Min(originalImage.Size.Width / newSize.Width, originalImage.Size.Height / newSize.Height));
            // Scale is the largest whole multiple of the target that fits in both dimensions;
            // below 1 it floors to 0 and the image comes back unchanged. E.g. 1000x600 to 200x200
            // gives min(5, 3) = 3, so the crop is 600x600 starting at (200, 0).
            if (scale <= 0)
            {
                return originalImage;
            }
            
            var cropWidth = newSize.Width * scale;
            var cropHeight = newSize.Height * scale;

            var cropRect = new CGRect((originalImage.Size.Width - cropWidth) / 2, (originalImage.Size.Height - cropHeight) / 2, cropWidth, cropHeight);
            var originalCgImage = originalImage.CGImage.WithImageInRect(cropRect);

            return new NSImage(originalCgImage, new CGSize(newSize.Width, newSize.Height));
        }

        public static NSImage Resize([NotNull] this NSImage originalImage, CGSize newSize)
        {
	        if (originalImage == null)
	        {
		        throw new ArgumentNullException(nameof(originalImage));
	        }

	        var resizedRect = new CGRect(0, 0, newSize.Width, newSize.Height);
            // Picks the representation best suited to drawing at the target rectangle in the
            // current graphics context.
            var imageRep = originalImage.BestRepresentation(resizedRect, NSGraphicsContext.CurrentContext, null);
            
            return NSImage.ImageWithSize(newSize, false, _ => imageRep.DrawInRect(resizedRect));
        }

		public static NSImage Blurrify([NotNull] this NSImage originalImage, Single blurRadius = 0)
		{
			if (originalImage == null)
			{
				throw new ArgumentNullException(nameof(originalImage));
			}

			using (var coreImageContext = CIContext.Create())
            using (var originalTiffData = originalImage.AsTiff())
            using (var originalCiImage = CIImage.FromData(originalTiffData))
            using (var filter = new CIGaussianBlur
            {
                Image = originalCiImage,
                Radius = blurRadius
            })
            {
                // The blur spreads past the image edges, so rendering is limited to the original
                // extent to keep the output the same size as the input.
                using (var blurredCgImage = coreImageContext.CreateCGImage(filter.OutputImage, originalCiImage.Extent))
                {
                    return new NSImage(blurredCgImage, originalCiImage.Extent.Size);
                }
            }
        }
    }
}
