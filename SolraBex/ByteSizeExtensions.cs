namespace Amazon.CloudDrive
{
    /// <summary>
    /// Binary size units in bytes, e.g. 64.Kibibytes() is 65536.
    /// </summary>
    public static class ByteSizeExtensions
    {
        public static long Kibibytes(this int value) => value * 1024L;

        public static long Mebibytes(this int value) => value * 1024L * 1024L;

        public static long Gibibytes(this int value) => value * 1024L * 1024L * 1024L;
    }
}
