using System;
using Autofac.Core;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    public static class AutofacExtensions
    {
        /// <summary>
        /// The current value, or null when it can't be resolved (e.g. customer services before
        /// sign-in); the failure is logged.
        /// </summary>
        [CanBeNull]
        public static T TryInvoke<T>([NotNull] this Mutable<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            try
            {
                return func();
            }
            catch (DependencyResolutionException ex)
            {
                App.Logger.Debug(ex, "{Type} could not be resolved", typeof(T).Name);
            }
            return default(T);
        }
    }
}
