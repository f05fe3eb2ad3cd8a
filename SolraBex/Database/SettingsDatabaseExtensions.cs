/*
 * Lets a member read or write a setting keyed by its own name. CallerMemberName fills in the name,
 * so AutoGet() called inside a property Foo reads the setting Foo, or returns defaultValue.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database
{
    public static class SettingsDatabaseExtensions
    {
        [CanBeNull]
        public static T AutoGet<T>([NotNull] this ISettingsDatabase db,
            [CanBeNull] T defaultValue = default,
            [CallerMemberName] String name = null)
        {
            return db.Get<T>(name, defaultValue);
        }

        public static bool AutoSet<T>([NotNull] this ISettingsDatabase db,
            [CanBeNull] T value,
            [CallerMemberName] string name = null)
        {
            return db.Set<T>(name, value);
        }
    }
}
