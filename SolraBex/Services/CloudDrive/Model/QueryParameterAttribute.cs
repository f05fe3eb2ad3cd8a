/*
 * Attribute for properties that stores one name string, checked for null in the constructor and
 * read back through PropertyName by code that reflects over it.
 */
using System;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using JetBrains.Annotations;

    #endregion

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class QueryParameterAttribute : Attribute
    {
        public QueryParameterAttribute([NotNull] string propertyName)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        }

        public string PropertyName { get; set; }
    }
}
