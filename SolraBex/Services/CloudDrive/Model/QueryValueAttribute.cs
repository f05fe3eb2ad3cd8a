/*
 * Attribute for fields or properties that holds one name string. StringName is get-only, so the
 * non-null value checked in the constructor cannot be changed afterwards.
 */
using System;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System;
    using JetBrains.Annotations;

    #endregion

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class QueryValueAttribute : Attribute
    {
        public QueryValueAttribute([NotNull] string stringName)
        {
            StringName = stringName ?? throw new ArgumentNullException(nameof(stringName));
        }

        [NotNull]
        public string StringName { get; }
    }
}
