/*
 * Wraps a byte count and renders it as text in bytes, KB, MB, GB or TB, where each unit is a power
 * of 1024. A format letter or a FileSizeUnit chooses the unit; the condensed form instead picks
 * the largest unit whose value is at least one. The number is formatted with a stored numeric
 * format string and joined by a space to a localized unit label. Equality and hashing use only the
 * byte count, so two sizes with different formats compare equal.
 */
using System;
using System.Globalization;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Implements IFormattable so it works in string.Format and interpolation, where a format after
    /// the colon, such as {size:G}, reaches ToString(format, provider).
    /// </summary>
    public struct FileSize : IFormattable, IEquatable<FileSize>
    {
        public const string NoDecimalFormat = "N0";
        public const string TwoDecimalFormat = "N2";
        /// <summary>
        /// Custom numeric format that shows at most two decimals and drops trailing zeros, so 1.5
        /// prints as "1.5" and 2.0 as "2".
        /// </summary>
        public const string TrailingTwoDecimalFormat = "0.##";
        private readonly long _bytes;
        /// <summary>
        /// True only when the caller supplied a format; it stops ToString(unit, provider) from
        /// replacing the format for GB and TB.
        /// </summary>
        private readonly bool _preserveFormat;
        private string _precisionFormat;
        
        public FileSize(long bytes)
        {
            _bytes = bytes;
            // Defaults to whole numbers; ToString(unit, provider) may switch this to two decimals
            // for GB and TB.
            _precisionFormat = FileSize.NoDecimalFormat;
            _preserveFormat = false;
        }

        public FileSize(long bytes, string precisionFormat)
        {
            if (precisionFormat == null) throw new ArgumentNullException(nameof(precisionFormat));
            _bytes = bytes;
            _precisionFormat = precisionFormat;
            _preserveFormat = true;
        }

        public long Bytes
        {
            get { return _bytes; }
        }

        /// <summary>
        /// The divisors are 1024 raised to the powers 1 to 4; for example, 1,610,612,736 bytes
        /// gives a GigaBytes value of 1.5.
        /// </summary>
        public double GigaBytes
        {
            get { return Bytes / 1073741824.0; }
        }

        public double KiloBytes
        {
            get { return Bytes / 1024.0; }
        }

        public double MegaBytes
        {
            get { return Bytes / 1048576.0; }
        }

        public double TeraBytes
        {
            get { return Bytes / 1099511627776.0; }
        }

        public static string ToString(long bytes)
        {
            return new FileSize(bytes).ToString();
        }

        public override string ToString()
        {
            return ToString(GetCondensedFileSizeUnit());
        }

        public string ToString(string format)
        {
            if (format == null) throw new ArgumentNullException(nameof(format));
            return ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Format letters are single characters and case-insensitive: B, K, M, G and T fix the
        /// unit, and C picks the unit the same way ToString() does. Any other string, including an
        /// empty one, throws NotSupportedException.
        /// </summary>
        public string ToString([NullGuard.AllowNull] string format, [NullGuard.AllowNull] IFormatProvider formatProvider)
        {
            // String interpolation passes a null format and provider (the general format).
            if (format == null) return ToString();
            formatProvider = formatProvider ?? CultureInfo.CurrentCulture;
            
            if (format != null)
            {
                switch (format)
                {
                    case "B":
                    case "b":
                        return ToString(FileSizeUnit.Bytes, formatProvider);
                    case "K":
                    case "k":
                        return ToString(FileSizeUnit.KiloBytes, formatProvider);
                    case "M":
                    case "m":
                        return ToString(FileSizeUnit.MegaBytes, formatProvider);
                    case "G":
                    case "g":
                        return ToString(FileSizeUnit.GigaBytes, formatProvider);
                    case "T":
                    case "t":
                        return ToString(FileSizeUnit.TeraBytes, formatProvider);
                    case "C":
                    case "c":
                        var unit = GetCondensedFileSizeUnit();
                        return ToString(unit, formatProvider);
                }
            }
            throw new NotSupportedException(string.Format("The format type {0} is not a supported file size conversion.", format));
        }

        public string ToString(FileSizeUnit unit)
        {
            return ToString(unit, CultureInfo.CurrentCulture);
        }

        public string ToString(FileSizeUnit unit, IFormatProvider formatProvider)
        {
            if (formatProvider == null) throw new ArgumentNullException(nameof(formatProvider));

            // Rejects the enum's zero value, which would otherwise be used as the divisor below.
            if (unit == default(FileSizeUnit))
                throw new NotSupportedException("The format type 0 is not a supported file size conversion.");

            // Preserve preset format if caller provided precision format string. Otherwise, go 2 decimals for GB and above.
            if (!_preserveFormat)
            {
                if (unit == FileSizeUnit.GigaBytes || unit == FileSizeUnit.TeraBytes)
                {
                    _precisionFormat = FileSize.TwoDecimalFormat;
                }
            }

            // The enum's numeric value is the divisor. For example, 1,610,612,736 bytes in
            // GigaBytes is 1.5, which N2 formats as "1.50" (separators follow the provider's
            // culture), followed by a space and the unit label.
            return string.Join(" ", ((double)Bytes / (long)unit).ToString(_precisionFormat, formatProvider), GetFileSizeUnitString(unit));
        }

        /// <summary>
        /// Checks from the largest unit down and returns the first whose value is at least 1. For
        /// example, 1,048,575 bytes is just under 1 MB, so it becomes KiloBytes (about 1023.999).
        /// Zero and negative sizes fall through to Bytes.
        /// </summary>
        private FileSizeUnit GetCondensedFileSizeUnit()
        {
            var unit = default(FileSizeUnit);
            if (TeraBytes >= 1)
                unit = FileSizeUnit.TeraBytes;
            else if (GigaBytes >= 1)
                unit = FileSizeUnit.GigaBytes;
            else if (MegaBytes >= 1)
                unit = FileSizeUnit.MegaBytes;
            else if (KiloBytes >= 1)
                unit = FileSizeUnit.KiloBytes;
            else
                unit = FileSizeUnit.Bytes;

            return unit;
        }

        private static string GetFileSizeUnitString(FileSizeUnit unit)
        {
            switch (unit)
            {
                case FileSizeUnit.Bytes:
                    return Strings.clouddrive_desktop_bytes;
                case FileSizeUnit.KiloBytes:
                    return Strings.clouddrive_desktop_kilobytes;
                case FileSizeUnit.MegaBytes:
                    return Strings.clouddrive_desktop_megabytes;
                case FileSizeUnit.GigaBytes:
                    return Strings.clouddrive_desktop_gigabytes;
                case FileSizeUnit.TeraBytes:
                    return Strings.clouddrive_desktop_terabytes;
            }
            // Fallback label for any unit value that no case above matches.
            return Strings.clouddrive_desktop_none;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (!(obj is FileSize))
                return false;
            var fileSize = (FileSize)obj;
            return Equals(fileSize);
        }

        public override int GetHashCode()
        {
            // Hashes only _bytes to stay consistent with Equals, which ignores the format fields.
            return _bytes.GetHashCode();
        }

        public bool Equals(FileSize other)
        {
            return other._bytes == _bytes;
        }

        public static bool operator ==(FileSize left, FileSize right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FileSize left, FileSize right)
        {
            return !(left == right);
        }

    }
}
