/*
 * Enum helpers that read a member's Description attribute by reflection and OR a set of flags into
 * one value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Amazon.CloudDrive.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description] text, or its name when it has none.
        /// </summary>
        public static string GetDescription<T>(this T value) where T : struct
        {
            var name = value.ToString();
            // A combined flags value or an undefined number has no field of that name, so the
            // ToString text is returned.
            var field = typeof(T).GetField(name);
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? name;
        }

        /// <summary>
        /// Empty input gives the zero value; the OR is done in long.
        /// </summary>
        public static T CombineFlags<T>(IEnumerable<T> flags) where T : struct, Enum =>
            (T)Enum.ToObject(typeof(T), flags.Aggregate(0L, (all, flag) => all | Convert.ToInt64(flag)));
    }
}
