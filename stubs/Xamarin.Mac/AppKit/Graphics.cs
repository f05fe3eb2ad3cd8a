// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): colours, fonts, images,
// cursors, paths, shadows, appearances and text attributes. They hold their values; drawing does nothing.
// Images are blank placeholders (missing art is blank).
using System;
using System.Collections.Generic;
using CoreGraphics;
using CoreImage;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        NSColor(nfloat r, nfloat g, nfloat b, nfloat a)
        {
            RedComponent = r;
            GreenComponent = g;
            BlueComponent = b;
            AlphaComponent = a;
        }

        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);

        public static NSColor Clear => new NSColor(0, 0, 0, 0);
        public static NSColor White => new NSColor(1, 1, 1, 1);
        public static NSColor Black => new NSColor(0, 0, 0, 1);
        public static NSColor Red => new NSColor(1, 0, 0, 1);
        public static NSColor Cyan => new NSColor(0, 1, 1, 1);
        public static NSColor Gray => new NSColor(0.5f, 0.5f, 0.5f, 1);
        public static NSColor Orange => new NSColor(1, 0.5f, 0, 1);
        public static NSColor Yellow => new NSColor(1, 1, 0, 1);

        public virtual nfloat RedComponent { get; }
        public virtual nfloat GreenComponent { get; }
        public virtual nfloat BlueComponent { get; }
        public virtual nfloat AlphaComponent { get; }
        public virtual CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public virtual NSColor UsingColorSpace(NSColorSpace space) => this;
        public virtual void Set() { }
        public virtual void SetFill() { }
        public virtual void SetStroke() { }

    }

    public class NSColorSpace : NSObject
    {
        public static NSColorSpace DeviceRGBColorSpace { get; } = new NSColorSpace();
    }

    public static class NSFontWeight
    {
        public static nfloat Light => -0.4f;
    }

    public class NSFont : NSObject
    {
        NSFont(string name, nfloat size, nfloat weight)
        {
            FontName = name;
            PointSize = size;
            Weight = weight;
        }

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize, 0);
        public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight) => new NSFont(".AppleSystemUIFont", fontSize, weight);
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", fontSize, 0.4f);
        public static NSFont FromFontName(string fontName, nfloat fontSize) => new NSFont(fontName, fontSize, 0);

        public virtual string FontName { get; }
        public virtual nfloat PointSize { get; }
        public nfloat Weight { get; }
        public virtual nfloat UnderlinePosition => -PointSize / 10;
        public virtual CGRect BoundingRectForFont => new CGRect(0, -PointSize / 4, PointSize, PointSize * 1.25f);
    }

    public class NSImageRep : NSObject
    {
        public virtual CGSize Size { get; set; }
        public virtual bool DrawInRect(CGRect rect) => true;
    }

    public class NSCIImageRep : NSImageRep
    {
        public static NSCIImageRep FromCIImage(CIImage image) => new NSCIImageRep { CIImage = image, Size = image?.Extent.Size ?? CGSize.Empty };
        public virtual CIImage CIImage { get; private set; }
    }

    public class NSImage : NSObject
    {
        readonly List<NSImageRep> representations = new List<NSImageRep>();

        public NSImage() { }
        public NSImage(CGSize aSize) { Size = aSize; }
        public NSImage(string fileName) { Name = fileName; }
        public NSImage(NSUrl url) { Name = url?.Path; }
        public NSImage(NSData data) { }
        public NSImage(CGImage cgImage, CGSize size) { Size = size; }

        // Missing art: every named image is a blank placeholder.
        public static NSImage ImageNamed(string name) => new NSImage { Name = name };

        public static NSImage ImageWithSize(CGSize size, bool flipped, Func<CGRect, bool> drawingHandler)
        {
            var image = new NSImage(size);
            drawingHandler?.Invoke(new CGRect(CGPoint.Empty, size));
            return image;
        }

        public virtual string Name { get; set; }
        public virtual CGSize Size { get; set; }
        public virtual bool Template { get; set; }
        public virtual CGImage CGImage => new CGImage((nint)(long)Math.Max(1, (double)Size.Width), (nint)(long)Math.Max(1, (double)Size.Height));
        public virtual void AddRepresentation(NSImageRep imageRep) => representations.Add(imageRep);
        public virtual NSImageRep BestRepresentation(CGRect rect, NSGraphicsContext context, NSDictionary hints) => new NSImageRep { Size = Size };
        public virtual NSData AsTiff() => NSData.FromArray(new byte[0]);
        // While the focus is locked the image is the current context (nothing is drawn into it).
        public virtual void LockFocus() => LockFocusFlipped(false);
        public virtual void LockFocusFlipped(bool flipped)
        {
            unlocked = NSGraphicsContext.CurrentContext;
            NSGraphicsContext.CurrentContext = new NSGraphicsContext();
        }

        public virtual void UnlockFocus() => NSGraphicsContext.CurrentContext = unlocked;
        NSGraphicsContext unlocked;
        public virtual void Draw(CGRect rect) { }
        public virtual void Draw(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, nfloat delta) { }
        public virtual void DrawInRect(CGRect dstRect, CGRect srcRect, NSCompositingOperation operation, nfloat delta) { }
    }

    public class NSCursor : NSObject
    {
        public static NSCursor PointingHandCursor { get; } = new NSCursor();
        public static NSCursor ArrowCursor { get; } = new NSCursor();
    }

    public class NSBezierPath : NSObject
    {
        public static NSBezierPath FromRect(CGRect rect) => new NSBezierPath { Bounds = rect };
        public static NSBezierPath FromOvalInRect(CGRect rect) => new NSBezierPath { Bounds = rect };
        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) => new NSBezierPath { Bounds = rect };
        public static void StrokeLine(CGPoint point1, CGPoint point2) { }

        public virtual CGRect Bounds { get; private set; }
        public virtual nfloat LineWidth { get; set; } = 1;
        public virtual NSLineCapStyle LineCapStyle { get; set; }
        public virtual NSLineJoinStyle LineJoinStyle { get; set; }
        public virtual void MoveTo(CGPoint point) { }
        public virtual void LineTo(CGPoint point) { }
        public virtual void CurveTo(CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2) { }
        public virtual void ClosePath() { }
        public virtual void Fill() { }
        public virtual void Stroke() { }
        public virtual void AddClip() { }
    }

    public class NSGraphicsContext : NSObject
    {
        // No drawing happens: there is a current context only while an image's focus is locked.
        public static NSGraphicsContext CurrentContext { get; set; }
        public virtual CGContext CGContext { get; } = new CGContext();
        public virtual void SaveGraphicsState() { }
        public virtual void RestoreGraphicsState() { }
    }

    public class NSShadow : NSObject
    {
        public virtual nfloat ShadowBlurRadius { get; set; }
        public virtual NSColor ShadowColor { get; set; }
        public virtual CGSize ShadowOffset { get; set; }
    }

    public class NSAppearance : NSObject
    {
        public const string NameAqua = "NSAppearanceNameAqua";
        public const string NameDarkAqua = "NSAppearanceNameDarkAqua";

        NSAppearance(string name) { Name = name; }

        public static NSAppearance GetAppearance(string name) => new NSAppearance(name);

        // The system appearance; light unless a run sets it.
        public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance(NameAqua);

        public virtual string Name { get; }
        public virtual string FindBestMatch(string[] appearances) => Array.IndexOf(appearances, Name) >= 0 ? Name : null;
    }

    public struct NSEdgeInsets
    {
        public nfloat Top;
        public nfloat Left;
        public nfloat Bottom;
        public nfloat Right;

        public NSEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }
    }

    public class NSParagraphStyle : NSObject
    {
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual nfloat LineSpacing { get; set; }
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public static class NSStringAttributeKey
    {
        public static NSString Font { get; } = new NSString("NSFont");
        public static NSString ForegroundColor { get; } = new NSString("NSColor");
        public static NSString BackgroundColor { get; } = new NSString("NSBackgroundColor");
        public static NSString ParagraphStyle { get; } = new NSString("NSParagraphStyle");
        public static NSString UnderlineStyle { get; } = new NSString("NSUnderline");
        public static NSString UnderlineColor { get; } = new NSString("NSUnderlineColor");
        public static NSString StrokeColor { get; } = new NSString("NSStrokeColor");
        public static NSString StrokeWidth { get; } = new NSString("NSStrokeWidth");
        public static NSString BaselineOffset { get; } = new NSString("NSBaselineOffset");
        public static NSString Link { get; } = new NSString("NSLink");
        public static NSString Cursor { get; } = new NSString("NSCursor");
    }

    // The typed attributes (the dictionary itself is in the Foundation part of the stand-in).
    public partial class NSStringAttributes
    {
        public NSFont Font { get => Get<NSFont>(NSStringAttributeKey.Font); set => Set(NSStringAttributeKey.Font, value); }
        public NSColor ForegroundColor { get => Get<NSColor>(NSStringAttributeKey.ForegroundColor); set => Set(NSStringAttributeKey.ForegroundColor, value); }
        public NSColor BackgroundColor { get => Get<NSColor>(NSStringAttributeKey.BackgroundColor); set => Set(NSStringAttributeKey.BackgroundColor, value); }
        public NSParagraphStyle ParagraphStyle { get => Get<NSParagraphStyle>(NSStringAttributeKey.ParagraphStyle); set => Set(NSStringAttributeKey.ParagraphStyle, value); }
        public NSColor UnderlineColor { get => Get<NSColor>(NSStringAttributeKey.UnderlineColor); set => Set(NSStringAttributeKey.UnderlineColor, value); }
        public NSColor StrokeColor { get => Get<NSColor>(NSStringAttributeKey.StrokeColor); set => Set(NSStringAttributeKey.StrokeColor, value); }
        public NSObject Link { get => Get<NSObject>(NSStringAttributeKey.Link); set => Set(NSStringAttributeKey.Link, value); }

        public int? UnderlineStyle
        {
            get => (int?)Get<NSNumber>(NSStringAttributeKey.UnderlineStyle)?.DoubleValue;
            set => Set(NSStringAttributeKey.UnderlineStyle, value.HasValue ? NSNumber.FromInt32(value.Value) : null);
        }

        public float? StrokeWidth
        {
            get => (float?)Get<NSNumber>(NSStringAttributeKey.StrokeWidth)?.DoubleValue;
            set => Set(NSStringAttributeKey.StrokeWidth, value.HasValue ? NSNumber.FromDouble(value.Value) : null);
        }
    }

    // Fluent setters the app's code chains on NSStringAttributes (not Xamarin API; extension methods so
    // they sit beside the same-named properties).
    public static class NSStringAttributesFluent
    {
        public static NSStringAttributes Font(this NSStringAttributes a, NSFont font)
        {
            a.Font = font;
            return a;
        }

        public static NSStringAttributes ForegroundColor(this NSStringAttributes a, NSColor color)
        {
            a.ForegroundColor = color;
            return a;
        }

        public static NSStringAttributes ParagraphStyle(this NSStringAttributes a, NSParagraphStyle style)
        {
            a.ParagraphStyle = style;
            return a;
        }

        public static NSStringAttributes Cursor(this NSStringAttributes a, NSCursor cursor)
        {
            a.Set(NSStringAttributeKey.Cursor, cursor);
            return a;
        }
    }

    public static class NSStringDrawing_NSString
    {
        public static CGSize StringSize(NSString This, NSDictionary attributes) => This.StringSize(attributes);
        public static CGSize StringSize(NSString This, NSStringAttributes attributes) => This.StringSize(attributes);
    }
}
