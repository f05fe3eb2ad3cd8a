// Stand-in for Xamarin.Mac namespaces the app only imports (MonoMac.*, Network, CoreText) and for the
// AVFoundation helper it calls. A namespace exists for other assemblies only through a type in it, hence the
// empty internal placeholders.
using System;
using CoreGraphics;

namespace MonoMac.AppKit
{
    static class NamespacePlaceholder { }
}

namespace MonoMac.Foundation
{
    static class NamespacePlaceholder { }
}

namespace Network
{
    static class NamespacePlaceholder { }
}

namespace CoreText
{
    static class NamespacePlaceholder { }
}

namespace AVFoundation
{
    public static class AVUtilities
    {
        // The largest rect of the given aspect ratio that fits inside the rect, centred in it.
        public static CGRect WithAspectRatio(this CGRect self, CGSize aspectRatio)
        {
            if (aspectRatio.Width <= 0 || aspectRatio.Height <= 0)
            {
                return CGRect.Empty;
            }

            nfloat scale = nfloat.Min(self.Width / aspectRatio.Width, self.Height / aspectRatio.Height);
            nfloat w = aspectRatio.Width * scale, h = aspectRatio.Height * scale;
            return new CGRect(self.X + (self.Width - w) / 2, self.Y + (self.Height - h) / 2, w, h);
        }
    }
}
