// Stand-in for Apple's CoreGraphics framework (Xamarin.Mac is not available on Linux): geometry value types.
using System;

namespace CoreGraphics
{
    /// <summary>
    /// Point, size and rectangle value types with CoreGraphics-style arithmetic, equality and set
    /// operations, where CGRect.Null marks "no rectangle" with an infinite origin. GetMinX,
    /// GetMidX, GetMaxX and their Y forms, Contains, Intersect, Union and Inset all work on the
    /// standardized rectangle, so a negative width or height is measured back from X + Width or Y +
    /// Height. Left, Right, Top and Bottom use the raw fields instead. Intersect and Inset return
    /// Null when no area is left.
    /// </summary>
    public struct CGPoint : IEquatable<CGPoint>
    {
        public static readonly CGPoint Empty;
        public nfloat X;
        public nfloat Y;

        public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
        public CGPoint(double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
        public CGPoint(float x, float y) { X = x; Y = y; }

        public bool IsEmpty => X == 0 && Y == 0;

        public static CGPoint operator +(CGPoint pt, CGSize sz) => new CGPoint(pt.X + sz.Width, pt.Y + sz.Height);
        public static CGPoint operator -(CGPoint pt, CGSize sz) => new CGPoint(pt.X - sz.Width, pt.Y - sz.Height);
        public static bool operator ==(CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(CGPoint a, CGPoint b) => !(a == b);
        public bool Equals(CGPoint other) => this == other;
        public override bool Equals(object obj) => obj is CGPoint p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }

    public struct CGSize : IEquatable<CGSize>
    {
        public static readonly CGSize Empty;
        public nfloat Width;
        public nfloat Height;

        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
        public CGSize(float width, float height) { Width = width; Height = height; }

        public bool IsEmpty => Width == 0 && Height == 0;

        public static CGSize operator +(CGSize a, CGSize b) => new CGSize(a.Width + b.Width, a.Height + b.Height);
        public static CGSize operator -(CGSize a, CGSize b) => new CGSize(a.Width - b.Width, a.Height - b.Height);
        public static bool operator ==(CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGSize a, CGSize b) => !(a == b);
        public bool Equals(CGSize other) => this == other;
        public override bool Equals(object obj) => obj is CGSize s && this == s;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }

    public struct CGRect : IEquatable<CGRect>
    {
        public static readonly CGRect Empty;
        public static readonly CGRect Null = new CGRect(nfloat.PositiveInfinity, nfloat.PositiveInfinity, 0, 0);
        public nfloat X;
        public nfloat Y;
        public nfloat Width;
        public nfloat Height;

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
        public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
        public CGRect(float x, float y, float width, float height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public static CGRect FromLTRB(nfloat left, nfloat top, nfloat right, nfloat bottom) => new CGRect(left, top, right - left, bottom - top);

        public CGPoint Location
        {
            get => new CGPoint(X, Y);
            set { X = value.X; Y = value.Y; }
        }

        public CGSize Size
        {
            get => new CGSize(Width, Height);
            set { Width = value.Width; Height = value.Height; }
        }

        public nfloat Left => X;
        public nfloat Top => Y;
        public nfloat Right => X + Width;
        public nfloat Bottom => Y + Height;
        public bool IsEmpty => Width <= 0 || Height <= 0;
        public bool IsNull => nfloat.IsInfinity(X) || nfloat.IsInfinity(Y);

        nfloat MinX => Width < 0 ? X + Width : X;
        nfloat MinY => Height < 0 ? Y + Height : Y;
        nfloat AbsW => nfloat.Abs(Width);
        nfloat AbsH => nfloat.Abs(Height);

        public nfloat GetMinX() => MinX;
        public nfloat GetMinY() => MinY;
        public nfloat GetMidX() => MinX + AbsW / 2;
        public nfloat GetMidY() => MinY + AbsH / 2;
        public nfloat GetMaxX() => MinX + AbsW;
        public nfloat GetMaxY() => MinY + AbsH;

        public CGRect Standardize() => new CGRect(MinX, MinY, AbsW, AbsH);

        public bool Contains(CGPoint pt) => pt.X >= MinX && pt.X < GetMaxX() && pt.Y >= MinY && pt.Y < GetMaxY();
        public bool Contains(CGRect r) => !r.IsNull && !IsNull && r.GetMinX() >= MinX && r.GetMinY() >= MinY && r.GetMaxX() <= GetMaxX() && r.GetMaxY() <= GetMaxY();

        public bool IntersectsWith(CGRect r) =>
            !IsEmpty && !r.IsEmpty && r.GetMinX() < GetMaxX() && MinX < r.GetMaxX() && r.GetMinY() < GetMaxY() && MinY < r.GetMaxY();

        public static CGRect Intersect(CGRect a, CGRect b)
        {
            if (!a.IntersectsWith(b))
            {
                return Null;
            }

            nfloat x = nfloat.Max(a.GetMinX(), b.GetMinX()), y = nfloat.Max(a.GetMinY(), b.GetMinY());
            return new CGRect(x, y, nfloat.Min(a.GetMaxX(), b.GetMaxX()) - x, nfloat.Min(a.GetMaxY(), b.GetMaxY()) - y);
        }

        public void Intersect(CGRect r) => this = Intersect(this, r);

        public static CGRect Union(CGRect a, CGRect b)
        {
            if (a.IsNull)
            {
                return b;
            }

            if (b.IsNull)
            {
                return a;
            }

            nfloat x = nfloat.Min(a.GetMinX(), b.GetMinX()), y = nfloat.Min(a.GetMinY(), b.GetMinY());
            return new CGRect(x, y, nfloat.Max(a.GetMaxX(), b.GetMaxX()) - x, nfloat.Max(a.GetMaxY(), b.GetMaxY()) - y);
        }

        public CGRect UnionWith(CGRect r) => Union(this, r);

        // Inset shrinks by dx/dy on each side; Inflate grows (both as in Xamarin.Mac).
        public CGRect Inset(nfloat dx, nfloat dy)
        {
            CGRect r = Standardize();
            r.X += dx;
            r.Y += dy;
            r.Width -= 2 * dx;
            r.Height -= 2 * dy;
            return r.Width < 0 || r.Height < 0 ? Null : r;
        }

        public static CGRect Inflate(CGRect rect, nfloat x, nfloat y)
        {
            rect.Inflate(x, y);
            return rect;
        }

        public void Inflate(nfloat x, nfloat y)
        {
            X -= x;
            Y -= y;
            Width += 2 * x;
            Height += 2 * y;
        }


        public static bool operator ==(CGRect a, CGRect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGRect a, CGRect b) => !(a == b);
        public bool Equals(CGRect other) => this == other;
        public override bool Equals(object obj) => obj is CGRect r && this == r;
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
    }
}
