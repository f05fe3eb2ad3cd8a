using System;

namespace Amazon.CloudDrive.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        ///     Returns first given number of characters of the given string.
        /// </summary>
        /// <param name="string">String to get substring of.</param>
        /// <param name="count">Number of characters in the substring.</param>
        /// <returns>First given number of characters.</returns>
        public static string FirstChars(this string @string, int count)
        {
            if (@string == null)
            {
                throw new ArgumentNullException(nameof(@string));
            }

            if (count <= 0)
            {
                return string.Empty;
            }

            if (@string.Length <= count)
            {
                return @string; // the given string is shorter or equal to count
            }

            return @string.Substring(0, count);
        }

        /// <summary>
        ///     Returns last given number of characters of the given string.
        /// </summary>
        /// <param name="string">String to get substring of.</param>
        /// <param name="count">Number of characters in the substring.</param>
        /// <returns>Last given number of characters.</returns>
        public static string LastChars(this string @string, int count)
        {
            if (@string == null)
            {
                throw new ArgumentNullException(nameof(@string));
            }

            if (count <= 0)
            {
                return string.Empty;
            }

            if (@string.Length <= count)
            {
                return @string; // the given string is shorter or equal to count
            }

            return @string.Substring(@string.Length - count, count);
        }

        /// <summary>
        ///     Returns the value that should be used for dialup.
        /// </summary>
        public static uint ToDialupValue(this string dsn)
        {
            if (dsn == null)
            {
                throw new ArgumentNullException(nameof(dsn));
            }

            // The result always falls between 0 and 99, taken from the CRC32 of the string.
            return dsn.ToCrc32() % 100;
        }
    }
}
