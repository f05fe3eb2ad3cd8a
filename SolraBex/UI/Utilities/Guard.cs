using System;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Argument checks called by the view models and workers; each throws ArgumentNullException naming the argument.
    /// </summary>
    public static class Guard
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void ArgNotNull(object value, string name) => ArgumentNotNull(value, name);

        public static void RequireArgumentNotNull(string name, object value) => ArgumentNotNull(value, name);

        public static void NotNull(string name, object value) => ArgumentNotNull(value, name);

        /// <summary>
        /// Chainable form: Guard.NotNull(a, nameof(a)).NotNull(b, nameof(b)).
        /// </summary>
        public static Checked NotNull(object value, string name)
        {
            ArgumentNotNull(value, name);
            return default(Checked);
        }

        public struct Checked
        {
            public Checked NotNull(object value, string name) => Guard.NotNull(value, name);
        }
    }
}
