/*
 * Packs a string of exactly four characters into a 32-bit code, with the first character in the
 * high byte.
 */
using System;

namespace System
{
    public static class StringExtensions
    {
        public static uint GetAppleEventEnumCodeValue(this string s)
        {
            if(s == null)
            {
                throw new ArgumentNullException("s", "[NullGuard] s is null.");
            }

            if(s.Length != 4)
            {
                throw new ArgumentOutOfRangeException("s", s.Length, "The length of the Apple Enum must be four characters.");
            }

            // For "abcd": 0x61 << 24 | 0x62 << 16 | 0x63 << 8 | 0x64 = 0x61626364.
            return (uint)s[0] << 24 | (uint)s[1] << 16 | (uint)s[2] << 8 | s[3];
        }
    }
}
