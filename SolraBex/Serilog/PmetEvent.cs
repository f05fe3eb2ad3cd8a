/*
 * Builds Serilog events that each carry one metrics line of plain text. Fire formats the current
 * UTC time, the app's domain and source, the first letter of the level, the metric name, the
 * counters, an optional note and optional pivots into one string. It then parses that finished
 * string as the event's message template and passes no properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Amazon.CloudDrive;
using JetBrains.Annotations;
using Serilog.Events;
using Serilog.Parsing;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public class PmetEvent : LogEvent
    {
        /// <summary>
        /// For example, domain D, level Information, source S, name N, counters a=1 and b=2, note x
        /// and pivots 1 and 2 give "&lt;time&gt; D: I S:N:a=1, b=2:x:(1,2)".
        /// </summary>
        private const string Format = "{0:yyMMdd:HHmmss} {1}: {2} {3}:{4}:{5}:{6}:({7})";
        private const string PivotsSeparator = ",";

        private PmetEvent(DateTimeOffset timestamp, LogEventLevel level, [CanBeNull] Exception exception,
            MessageTemplate messageTemplate, IEnumerable<LogEventProperty> properties)
            : base(timestamp, level, exception, messageTemplate, properties)
        { }

        public static PmetEvent Fire(IAppInfo appInfo, string name, IDictionary<string, long> counters,
            string note = null, LogEventLevel level = LogEventLevel.Information, IEnumerable<object> pivots = null)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (counters == null) throw new ArgumentNullException(nameof(counters));

            var timestamp = DateTimeOffset.UtcNow;
            // The level contributes only its first letter, so Information gives "I" and Fatal
            // gives "F". A null note formats as empty text, which leaves an empty field between
            // two colons.
            var content = string.Format(Format, timestamp.ToUniversalTime(),
                 appInfo.PmetDomain, level.ToString().Substring(0, 1), appInfo.PmetSource, name,
                FormatDictionary(counters), note, FormatPivots(pivots)
            );
            var parser = new MessageTemplateParser();
            var messageTemplate = parser.Parse(content);
            return new PmetEvent(timestamp.ToLocalTime(), level, null, messageTemplate, Array.Empty<LogEventProperty>());
        }

        /// <summary>
        /// Joins the entries as key=value pairs separated by ", " in the dictionary's enumeration
        /// order; an empty dictionary gives an empty string.
        /// </summary>
        private static string FormatDictionary(IDictionary<string, long> dictionary)
        {
            var isFirst = true;
            var builder = new StringBuilder();

            foreach(var item in dictionary)
            {
                if(isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    builder.Append(", ");
                }

                builder.Append(item.Key);
                builder.Append("=");
                builder.Append(item.Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Null or empty pivots give an empty string, so the line ends with "()". Otherwise each
        /// pivot's ToString result is joined with a comma and no space.
        /// </summary>
        private static string FormatPivots([CanBeNull]IEnumerable<object> pivots)
        {
            if(pivots != null && pivots.Any())
            {
                return string.Join(PivotsSeparator, pivots);
            }
            return string.Empty;
        }
    }
}
