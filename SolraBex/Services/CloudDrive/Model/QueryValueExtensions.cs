using System;
using System.Reflection;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public static class QueryValueExtensions
    {
        /// <summary>
        /// The member's [QueryValue] string, e.g. SortOrder.Descending gives "DESC"; a member
        /// without one gives its lower-cased name.
        /// </summary>
        public static string GetQueryValueString(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<QueryValueAttribute>()?.StringName
            ?? value.ToString().ToLowerInvariant();
    }
}
