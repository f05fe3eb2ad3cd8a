// Stand-in for the Apple CoreImage framework (Xamarin.Mac is not available on Linux): filters keep their
// inputs; there is no image processing, so an output is its input image.
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreImage
{
    /// <summary>
    /// Images, vectors, filters and a context that carry only sizes and filter inputs.
    /// </summary>
    public class CIImage : NSObject
    {
        public virtual CGRect Extent { get; private set; }

        public static CIImage FromData(NSData data) => new CIImage();
        public static CIImage FromCGImage(CGImage image) => new CIImage { Extent = new CGRect(0, 0, image.Width, image.Height) };
        public static implicit operator CIImage(CGImage image) => FromCGImage(image);
    }

    public class CIVector : NSObject
    {
        public CIVector(nfloat x, nfloat y, nfloat z, nfloat w) { Values = new[] { x, y, z, w }; }

        public nfloat[] Values { get; }
    }

    public class CIFilter : NSObject
    {
        readonly Dictionary<string, NSObject> inputs = new Dictionary<string, NSObject>();

        protected CIFilter(string name) { Name = name; }

        public static CIFilter FromName(string name) => new CIFilter(name);

        public virtual string Name { get; }
        public virtual void SetDefaults() => inputs.Clear();
        public override void SetValueForKey(NSObject value, NSString key) => inputs[key] = value;
        public override NSObject ValueForKey(NSString key) => inputs.TryGetValue(key, out NSObject v) ? v : null;
        public virtual CIImage Image { get => ValueForKey(new NSString("inputImage")) as CIImage; set => SetValueForKey(value, new NSString("inputImage")); }
        public virtual CIImage OutputImage => Image;
    }

    public class CIColorInvert : CIFilter
    {
        public CIColorInvert() : base("CIColorInvert") { }
    }

    public class CIGaussianBlur : CIFilter
    {
        public CIGaussianBlur() : base("CIGaussianBlur") { }

        /// <summary>
        /// Radius is a plain property here and is not among the stored inputs, unlike CoreImage,
        /// where it sets inputRadius.
        /// </summary>
        public float Radius { get; set; } = 10;
    }

    public class CIContext : NSObject
    {
        public static CIContext Create() => new CIContext();

        public virtual CGImage CreateCGImage(CIImage image, CGRect fromRect) =>
            new CGImage((nint)(long)System.Math.Max(1, (double)fromRect.Width), (nint)(long)System.Math.Max(1, (double)fromRect.Height));
    }
}
