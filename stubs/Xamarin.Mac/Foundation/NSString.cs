// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): strings and
// attributed strings.
using System;
using System.Runtime.InteropServices;
using System.Text;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Foundation
{
    public partial class NSString : NSObject, IComparable<NSString>
    {
        public static readonly NSString Empty = new NSString(string.Empty);
        readonly string value;

        public NSString() : this(string.Empty) { }
        public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }

        public nint Length => value.Length;
        public char this[nint index] => value[(int)index];

        public static implicit operator string(NSString str) => str?.value;
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
        public static bool operator ==(NSString a, NSString b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));
        public static bool operator !=(NSString a, NSString b) => !(a == b);

        public override string ToString() => value;
        public override bool IsEqual(NSObject other) => other is NSString s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(NSString other) => string.CompareOrdinal(value, other?.value);

        // Managed strings, or the stand-in's native string objects (see NativeStandIn).
        public static string FromHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            if (NSObjectRegistry.Lookup(handle) is NSObject o)
            {
                return o.ToString();
            }

            return ObjCRuntime.NativeStandIn.ReadString(handle);
        }

        internal override IntPtr CreateHandle() => ObjCRuntime.NativeStandIn.AllocString(value);

        internal override void FreeHandle(IntPtr handle) => Marshal.FreeHGlobal(handle);

        /// <summary>
        /// The encoding argument is ignored and escaping is left to Uri.EscapeUriString, whereas
        /// Foundation escapes with the encoding it is given.
        /// </summary>
        public NSString CreateStringByAddingPercentEscapes(NSStringEncoding encoding) =>
            new NSString(Uri.EscapeUriString(value));

        // Text drawing and measuring: there is no rendering here.
        public CGSize StringSize(NSStringAttributes attributes) => CGSize.Empty;
        public CGSize StringSize(NSDictionary attributes) => CGSize.Empty;
        public void DrawString(CGPoint point, NSStringAttributes attributes) { }
        public void DrawString(CGRect rect, NSStringAttributes attributes) { }
        public void DrawString(CGPoint point, NSDictionary attributes) { }
        public void DrawString(CGRect rect, NSDictionary attributes) { }

        public CGRect GetBoundingRect(CGSize size, NSStringDrawingOptions options, NSStringAttributes attributes, NSObject context) =>
            CGRect.Empty;

        public CGRect GetBoundingRect(CGSize size, NSStringDrawingOptions options, NSDictionary attributes) => CGRect.Empty;
    }

    public partial class NSAttributedString : NSObject
    {
        internal readonly NSMutableDictionary attrs = new NSMutableDictionary();

        public NSAttributedString() : this(string.Empty) { }
        public NSAttributedString(string str) { Text = str ?? string.Empty; }
        public NSAttributedString(NSString str) : this(str?.ToString()) { }
        public NSAttributedString(string str, NSDictionary attributes) : this(str) { CopyAttrs(attributes); }
        public NSAttributedString(string str, NSStringAttributes attributes) : this(str) { CopyAttrs(attributes?.Dictionary); }
        public NSAttributedString(NSAttributedString other) : this(other?.Value) { CopyAttrs(other?.attrs); }

        protected string Text { get; set; }
        public string Value => Text;
        public nint Length => Text.Length;
        public override string ToString() => Text;
        /// <summary>
        /// Only the text is compared, so two strings with the same text but different attributes
        /// are equal here; Foundation's attributed-string equality also compares the attributes.
        /// </summary>
        public override bool IsEqual(NSObject other) => other is NSAttributedString s && s.Text == Text;
        public override int GetHashCode() => Text.GetHashCode();

        // Measuring and drawing are inert (no text layout here).
        public CGSize Size => CGSize.Empty;
        public void DrawString(CGPoint point) { }
        public void DrawString(CGRect rect) { }

        protected void CopyAttrs(NSDictionary d)
        {
            if (d != null)
            {
                foreach (var kv in d)
                {
                    attrs[kv.Key] = kv.Value;
                }
            }
        }
    }

    public partial class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }
        public NSMutableAttributedString(string str) : base(str) { }
        public NSMutableAttributedString(string str, NSDictionary attributes) : base(str, attributes) { }
        public NSMutableAttributedString(string str, NSStringAttributes attributes) : base(str, attributes) { }
        public NSMutableAttributedString(NSAttributedString other) : base(other) { }

        public void SetString(NSAttributedString attrString)
        {
            Text = attrString?.Value ?? string.Empty;
            attrs.Clear();
            CopyAttrs(attrString?.attrs);
        }
        /// <summary>
        /// The range is ignored: the attribute is stored once for the whole string, whereas
        /// Foundation applies it only to the characters in the range.
        /// </summary>
        public void AddAttribute(NSString name, NSObject value, NSRange range) => attrs[name] = value;
        /// <summary>
        /// Here too the range is ignored and every attribute covers the whole string, unlike
        /// Foundation, which limits them to the range.
        /// </summary>
        public void AddAttributes(NSDictionary attributes, NSRange range) => CopyAttrs(attributes);
        public void AddAttributes(NSStringAttributes attributes, NSRange range) => CopyAttrs(attributes?.Dictionary);

        // Fluent helper the app calls with one argument (applies to the whole string).
        public NSMutableAttributedString AddAttributes(NSStringAttributes attributes)
        {
            CopyAttrs(attributes?.Dictionary);
            return this;
        }
    }
}

namespace AppKit
{
    // Attribute set for attributed strings; the typed AppKit properties (font, colours, ...) are added in
    // the AppKit part of the stand-in.
    public partial class NSStringAttributes
    {
        public NSStringAttributes() : this(new NSMutableDictionary()) { }

        public NSStringAttributes(NSDictionary dictionary)
        {
            Dictionary = dictionary as NSMutableDictionary ?? new NSMutableDictionary(dictionary);
        }

        public NSMutableDictionary Dictionary { get; }

        protected internal T Get<T>(NSString key) where T : NSObject => Dictionary.ObjectForKey(key) as T;

        protected internal void Set(NSString key, NSObject value)
        {
            if (value == null)
            {
                Dictionary.Remove(key);
            }
            else
            {
                Dictionary[key] = value;
            }
        }
    }
}
