using System;

namespace Amazon.CloudDrive.Services.FilesSync.Metrics
{
    /// <summary>Throw helpers used by the sync rules.</summary>
    public static class Exceptions
    {
        public static void ThrowArgumentNull(string paramName)
        {
            throw new ArgumentNullException(paramName);
        }

        /// <summary>Returns the value, or throws when it is null.</summary>
        public static T ThrowIfNull<T>(this T value, string name = null) where T : class
        {
            return value ?? throw new InvalidOperationException((name ?? typeof(T).Name) + " is null");
        }
    }
}
