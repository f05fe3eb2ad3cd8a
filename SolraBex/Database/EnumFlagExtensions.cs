namespace System
{
    public static class EnumFlagExtensions
    {
        /// <summary>True when every bit of a non-zero flag is set in value (a zero flag is never "set").</summary>
        public static bool IsFlagSet<T>(this T value, T flag) where T : struct, Enum
        {
            var bits = Convert.ToInt64(flag);
            return bits != 0 && (Convert.ToInt64(value) & bits) == bits;
        }
    }
}
