using System;

namespace Amazon.CloudDrive.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Throws ArgumentNullException naming the argument when the value is null; else returns it.</summary>
        public static T ThrowIfNull<T>(this T value, string name) where T : class
        {
            return value ?? throw new ArgumentNullException(name);
        }
    }
}
