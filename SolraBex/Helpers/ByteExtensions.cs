/*
 * Tests byte arrays for fixed leading signatures. Each public extension rejects null and then
 * hands the buffer to ByteCompare with one of the static arrays. IsJpegBom is the exception: it
 * requires exactly two bytes and checks them against the first two entries of the JPEG header
 * array.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
    public static class ByteExtensions
    {
        private static readonly byte[] JpegHeader = { 255, 216, 255, 224 };
        private static readonly byte[] JpegTrailer = { 255, 217 };
        private static readonly byte[] PngHeader = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool IsJpegBom(this byte[] byteOrderMark)
        {
            if (byteOrderMark == null) throw new ArgumentNullException(nameof(byteOrderMark));
            // Unlike the other checks, the length must be exactly two, so a longer buffer with the
            // same first two bytes returns false.
            if (byteOrderMark.Length != 2) return false;

            return byteOrderMark[0] == JpegHeader[0] && byteOrderMark[1] == JpegHeader[1];
        }

        public static bool IsJpegHeader(this byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            return ByteCompare(buffer, JpegHeader);
        }

        public static bool IsJpegTrailer(this byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            return ByteCompare(buffer, JpegTrailer);
        }

        public static bool IsPngHeader(this byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            return ByteCompare(buffer, PngHeader);
        }

        /// <summary>
        /// Compares a buffer to an expected byte array
        /// </summary>
        /// <param name="buffer">The buffer received</param>
        /// <param name="expected">The byte array we are comparing against</param>
        /// <returns>True if the arrays are equal, false otherwise</returns>
        private static bool ByteCompare(byte[] buffer, byte[] expected)
        {
            // Only a prefix is compared, and extra bytes are ignored. For example, a 10-byte
            // buffer checked against the 2-byte trailer array compares bytes 0 and 1, not the
            // buffer's end. An empty buffer is always shorter and returns false.
            if (buffer.Length < expected.Length)
            {
                return false;
            }

            for (var i = 0; i < expected.Length; i++)
            {
                if (expected[i] != buffer[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
