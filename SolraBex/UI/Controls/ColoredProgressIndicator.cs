/*
 * A spinning, indeterminate progress indicator that hides while stopped and can be tinted to any
 * single color. SetColor attaches a Core Image color-clamp filter as the view's content filter, so
 * every pixel the spinner draws is forced to the chosen color.
 */
using System;
using CoreImage;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls
{
    public class ColoredProgressIndicator : NSProgressIndicator
    {

        public ColoredProgressIndicator()
        {
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            this.Indeterminate = true;
            this.IsDisplayedWhenStopped = false;
            this.Style = NSProgressIndicatorStyle.Spinning;
        }

        public void SetColor(NSColor color)
        {
            if (color == null)
            {
                throw new ArgumentNullException(nameof(color));
            }

            var rgbColor = color.UsingColorSpace(NSColorSpace.DeviceRGBColorSpace);
            var red = rgbColor.RedComponent;
            var blue = rgbColor.BlueComponent;
            var green = rgbColor.GreenComponent;

            // Min and max share the same RGB, which pins each channel to that value: a red
            // component of 0.2 comes out as exactly 0.2. Alpha spans 0 to 1, so the spinner's
            // transparency is left as it was.
            var clampFromVector = new CIVector((nfloat)red, (nfloat)green, (nfloat)blue, 0);
            var clampToVector = new CIVector((nfloat)red, (nfloat)green, (nfloat)blue, 1);
            var monochromeFilter = CIFilter.FromName("CIColorClamp");
            monochromeFilter.SetDefaults();
            monochromeFilter.SetValueForKey(clampFromVector, new NSString("inputMinComponents"));
            monochromeFilter.SetValueForKey(clampToVector, new NSString("inputMaxComponents"));
            ContentFilters = new CIFilter[] { monochromeFilter };
            this.NeedsDisplay = true;
        }
    }
}
