using System;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// The name an enum member is reported under in the metrics.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AnalyticsTypeAttribute : Attribute
    {
        public AnalyticsTypeAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
