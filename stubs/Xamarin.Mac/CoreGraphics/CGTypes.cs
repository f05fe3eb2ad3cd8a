// Stand-in for Apple's CoreGraphics framework (Xamarin.Mac is not available on Linux): colours, images and
// drawing contexts hold their values; nothing is drawn.
using System;

namespace CoreGraphics
{
    /// <summary>
    /// Colours, images and contexts have no native object behind them: Handle is always zero and
    /// the context's drawing calls do nothing.
    /// </summary>
    public class CGColor : IDisposable
    {
        public CGColor(nfloat red, nfloat green, nfloat blue) : this(red, green, blue, 1) { }
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha) { Components = new[] { red, green, blue, alpha }; }
        /// <summary>
        /// A gray colour is stored here as four RGBA components, whereas CoreGraphics gives a gray
        /// colour two, gray and alpha.
        /// </summary>
        public CGColor(nfloat gray, nfloat alpha) { Components = new[] { gray, gray, gray, alpha }; }
        public CGColor(CGColor source, nfloat alpha) : this(source.Components[0], source.Components[1], source.Components[2], alpha) { }

        public IntPtr Handle => IntPtr.Zero;
        public nfloat[] Components { get; }
        public nfloat Alpha => Components[3];

        public static bool operator ==(CGColor a, CGColor b) => ReferenceEquals(a, b) || (a is not null && b is not null && a.Equals(b));
        public static bool operator !=(CGColor a, CGColor b) => !(a == b);
        public override bool Equals(object obj) => obj is CGColor c && c.Components.AsSpan().SequenceEqual(Components);
        public override int GetHashCode() => HashCode.Combine(Components[0], Components[1], Components[2], Components[3]);
        public void Dispose() { }
    }

    public class CGImage : IDisposable
    {
        public CGImage(nint width, nint height)
        {
            Width = width;
            Height = height;
        }

        public IntPtr Handle => IntPtr.Zero;
        public nint Width { get; }
        public nint Height { get; }

        public CGImage WithImageInRect(CGRect rect)
        {
            CGRect r = CGRect.Intersect(rect, new CGRect(0, 0, Width, Height));
            return r.IsNull ? null : new CGImage((nint)(double)r.Width, (nint)(double)r.Height);
        }

        public void Dispose() { }
    }

    public class CGContext : IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;
        public void SaveState() { }
        public void RestoreState() { }
        public void ClipToRect(CGRect rect) { }
        public void SetStrokeColor(CGColor color) { }
        public void TranslateCTM(nfloat tx, nfloat ty) { }
        public void Dispose() { }
    }
}
