/*
 * Builds log events for business metrics. The first Fire turns a metric name and an optional
 * count, tag, page and status into field values. The second Fire lays those values over a base row
 * of customer, session, timestamp, client and device values. It then builds a message template
 * with one named property per field, and keeps the dictionary on the event as Fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Serilog.Events;
using Serilog.Parsing;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// A business metric row as a log event. Fields holds the whole row: the session, client and
    /// device values plus the ones the caller gave, which win. The message lists every field.
    /// </summary>
    public class BusinessMetricEvent : LogEvent
    {
        /// <summary>
        /// One shared parser, since the template text varies with the fields present.
        /// </summary>
        private static readonly MessageTemplateParser Parser = new MessageTemplateParser();

        private BusinessMetricEvent(DateTimeOffset timestamp, LogEventLevel level, MessageTemplate messageTemplate,
            IEnumerable<LogEventProperty> properties, IDictionary<BusinessMetricFields, object> fields)
            : base(timestamp, level, null, messageTemplate, properties)
        {
            Fields = fields;
        }

        public IDictionary<BusinessMetricFields, object> Fields { get; }

        /// <summary>
        /// UTC, e.g. "2024-01-31 23:59:59.123".
        /// </summary>
        public static string FormatDate(DateTimeOffset date)
        {
            // Converts to UTC first, so one instant gives the same text whatever its offset. The
            // invariant culture keeps the digits and separators fixed.
            return date.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static BusinessMetricEvent Fire(ICustomerInfo customerInfo, BusinessMetrics eventName, long eventCount = 1,
            string eventTag = null, string pageName = null, LogEventLevel level = LogEventLevel.Information, string status = null)
        {
            // Name and count are always present. Tag, page and status are added only when not
            // null, so a null argument leaves that field out of the row.
            var fields = new Dictionary<BusinessMetricFields, object>
            {
                { BusinessMetricFields.EVENT_NAME, eventName.ToString() },
                { BusinessMetricFields.EVENT_COUNT, eventCount }
            };
            if (eventTag != null) fields[BusinessMetricFields.EVENT_TAG] = eventTag;
            if (pageName != null) fields[BusinessMetricFields.PAGE_NAME] = pageName;
            if (status != null) fields[BusinessMetricFields.STATUS] = status;

            return Fire(customerInfo, fields, level);
        }

        public static BusinessMetricEvent Fire(ICustomerInfo customerInfo, IDictionary<BusinessMetricFields, object> fields,
            LogEventLevel level = LogEventLevel.Information)
        {
            if (fields == null) throw new ArgumentNullException(nameof(fields));

            var now = DateTimeOffset.UtcNow;
            // Start and end are both the current time. CUSTOMER_ID is null when customerInfo is
            // null.
            var row = new Dictionary<BusinessMetricFields, object>
            {
                { BusinessMetricFields.CUSTOMER_ID, customerInfo?.CustomerId },
                { BusinessMetricFields.SESSION_ID, App.SessionId },
                { BusinessMetricFields.START_DATETIME_UTC, FormatDate(now) },
                { BusinessMetricFields.END_DATETIME_UTC, FormatDate(now) },
                { BusinessMetricFields.CLIENT_ID, App.Info.DeviceTypeId },
                { BusinessMetricFields.CLIENT_VERSION, App.Info.Version },
                { BusinessMetricFields.DEVICE_PLATFORM, App.Environment.OSModel },
                { BusinessMetricFields.DEVICE_VERSION, App.Environment.OS },
                { BusinessMetricFields.DEVICE_SERIAL_NUMBER, App.Info.DeviceSerialId }
            };
            foreach (var field in fields)
            {
                // Caller values replace base entries with the same key, e.g. a START_DATETIME_UTC
                // in fields replaces the current time.
                row[field.Key] = field.Value;
            }

            // The tripled braces produce literal braces around the key, so EVENT_NAME becomes
            // "EVENT_NAME={EVENT_NAME}" in the template.
            var template = Parser.Parse("Business metric " + string.Join(", ", row.Keys.Select(k => $"{k}={{{k}}}")));
            // Property names match the template's tokens, so each token renders its field's value.
            var properties = row.Select(f => new LogEventProperty(f.Key.ToString(), new ScalarValue(f.Value)));
            // The event timestamp is local time, while the row's date strings stay UTC.
            return new BusinessMetricEvent(now.ToLocalTime(), level, template, properties, row);
        }
    }
}
