// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): value boxes and errors.
using System;

namespace Foundation
{
    /// <summary>
    /// This NSValue has no members and holds nothing, unlike Foundation's, which wraps values such
    /// as points, sizes, rects and ranges.
    /// </summary>
    public class NSValue : NSObject
    {
    }

    public class NSNumber : NSValue, IComparable<NSNumber>
    {
        double value;

        public NSNumber() { }
        public NSNumber(int value) { this.value = value; Boxed = value; }
        public NSNumber(long value) { this.value = value; Boxed = value; }
        public NSNumber(double value) { this.value = value; Boxed = value; }
        public NSNumber(float value) { this.value = value; Boxed = value; }
        public NSNumber(bool value) { this.value = value ? 1 : 0; Boxed = value; }
        public NSNumber(nfloat value) : this((double)value) { }

        internal object Boxed { get; set; }

        // Booleans are two shared objects, as on macOS (callers compare them by reference).
        static readonly NSNumber True = new NSNumber(true), False = new NSNumber(false);

        public static NSNumber FromBoolean(bool value) => value ? True : False;
        public static NSNumber FromInt32(int value) => new NSNumber(value);
        public static NSNumber FromInt64(long value) => new NSNumber(value);
        public static NSNumber FromDouble(double value) => new NSNumber(value);
        public static NSNumber FromFloat(float value) => new NSNumber(value);
        public static NSNumber FromNFloat(nfloat value) => new NSNumber(value);

        public bool BoolValue => value != 0;
        public long Int64Value => Boxed is ulong u ? (long)u : Boxed is long l ? l : (long)value;
        public double DoubleValue => value;

        public override bool IsEqual(NSObject other) => other is NSNumber n && n.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(NSNumber other) => value.CompareTo(other?.value ?? 0);
        public override string ToString() => Boxed is bool b ? (b ? "1" : "0") : Convert.ToString(Boxed ?? value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class NSDate : NSObject, IComparable<NSDate>
    {
        public NSDate() : this(DateTime.UtcNow) { }
        NSDate(DateTime utc) { Utc = utc; }

        internal DateTime Utc { get; }

        public static NSDate Now => new NSDate();
        public static NSDate FromTimeIntervalSince1970(double secs) => new NSDate(DateTime.UnixEpoch.AddSeconds(secs));

        // As on Xamarin.Mac: an Unspecified kind is taken as local time; the result is UTC.
        public static explicit operator NSDate(DateTime dt)
        {
            if (dt.Kind == DateTimeKind.Unspecified)
            {
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
            }

            return new NSDate(dt.ToUniversalTime());
        }

        public static explicit operator DateTime(NSDate d) => d.Utc;

        public override bool IsEqual(NSObject other) => other is NSDate d && d.Utc == Utc;
        public override int GetHashCode() => Utc.GetHashCode();
        public int CompareTo(NSDate other) => Utc.CompareTo(other?.Utc ?? DateTime.MinValue);
        public override string ToString() => Utc.ToString("yyyy-MM-dd HH:mm:ss +0000");
    }

    public class NSData : NSObject
    {
        byte[] bytes;

        public NSData() { bytes = new byte[0]; }
        NSData(byte[] bytes) { this.bytes = bytes ?? new byte[0]; }

        public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());
        public nuint Length => (nuint)bytes.Length;
        public byte[] ToArray() => (byte[])bytes.Clone();
        // The bytes as UTF-8 text (as NSString would read them).
        public override string ToString() => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class NSError : NSObject
    {
        public NSError() : this(new NSString(""), 0) { }
        public NSError(NSString domain, nint code) : this(domain, code, null) { }

        public NSError(NSString domain, nint code, NSDictionary userInfo)
        {
            Domain = domain?.ToString();
            Code = code;
            UserInfo = userInfo ?? new NSDictionary();
        }

        public static NSString CocoaErrorDomain { get; } = new NSString("NSCocoaErrorDomain");
        public static NSString LocalizedDescriptionKey { get; } = new NSString("NSLocalizedDescription");
        public static NSString FilePathErrorKey { get; } = new NSString("NSFilePath");

        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; }
        public string HelpAnchor => UserInfo[new NSString("NSHelpAnchor")]?.ToString();

        public string LocalizedDescription =>
            UserInfo[LocalizedDescriptionKey]?.ToString()
            ?? $"The operation couldn’t be completed. ({Domain} error {Code}.)";

        public override string ToString() => LocalizedDescription;
    }

    public class NSErrorException : Exception
    {
        public NSErrorException(NSError error) : base(error?.LocalizedDescription) { Error = error; }
        public NSError Error { get; }
    }
}
