/*
 * Builds Serilog log events that carry a crash report as fixed text. The static constructor builds
 * the shared message template once: a metadata section with one labelled line per field, a blank
 * line, then an events section. Create checks its inputs, parses that template and supplies one
 * scalar property per placeholder, matched by name, so that rendering the message fills in the
 * report. Each event is Fatal, has no exception, and records a hash of the events text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;
using Serilog.Events;
using Serilog.Parsing;

namespace Serilog
{
    /// <summary>
    /// All string fields are split by new line characters.
    /// e.g. 'Process' field contains exactly one line of data,
    /// while 'Events' field may contain many lines of data
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CrashReportEvent : LogEvent
    {
        /// <summary>
        /// Lines end with a bare line feed whatever the platform's Environment.NewLine is.
        /// </summary>
        private const char UnixNewLine = '\n';

        static CrashReportEvent()
        {
            var messageBuilder = new StringBuilder();

            messageBuilder.AppendFormat("[Metadata]{0}", UnixNewLine);
            // Argument 0 is the line break and argument 1 the placeholder, so this appends
            // "Process: {Process:l}" followed by a line feed.
            messageBuilder.AppendFormat("Process: {1}{0}", UnixNewLine, GetFormatName("Process"));
            messageBuilder.AppendFormat("Version: {1}{0}", UnixNewLine, GetFormatName("Version"));
            messageBuilder.AppendFormat("OsBuildNumber: {1}{0}", UnixNewLine, GetFormatName("OsBuildNumber"));
            messageBuilder.AppendFormat("CrashTimeUtc: {1}{0}", UnixNewLine, GetFormatName("CrashTimeUtc"));
            messageBuilder.AppendFormat("CrashType: {1}{0}", UnixNewLine, GetFormatName("CrashType"));
            messageBuilder.AppendFormat("CrashDescriptor: {1}{0}", UnixNewLine, GetFormatName("CrashDescriptor"));
            messageBuilder.AppendFormat("ContentType: {1}{0}", UnixNewLine, GetFormatName("ContentType"));
            messageBuilder.AppendFormat("CrashDuplicateCount: {1}{0}", UnixNewLine, GetFormatName("CrashDuplicateCount"));
            messageBuilder.AppendFormat("MarketplaceID: {1}{0}", UnixNewLine, GetFormatName("MarketplaceID"));
            messageBuilder.AppendFormat("CountryOfResidence: {1}{0}", UnixNewLine, GetFormatName("CountryOfResidence"));
            messageBuilder.Append(UnixNewLine);
            messageBuilder.AppendFormat("[Events]{0}", UnixNewLine);
            // The events placeholder comes last and has no trailing line break, so the events
            // text, which may span many lines, ends the message.
            messageBuilder.Append(GetFormatName("Events"));

            MessageFormat = messageBuilder.ToString();
        }

        /// <summary>
        /// Because the setter is public, replacing this changes the layout that later Create calls
        /// parse; a placeholder with no matching property supplied in Create is not filled.
        /// </summary>
        public static string MessageFormat { get; set; }
        /// <summary>
        /// Holds the hash of the events text, computed by the ToHashString extension and set only
        /// by Create.
        /// </summary>
        public string EventsHash { get; private set; }

        private CrashReportEvent(DateTimeOffset timestamp, LogEventLevel level, Exception exception,
            MessageTemplate messageTemplate, IEnumerable<LogEventProperty> properties)
            : base(timestamp, level, exception, messageTemplate, properties)
        { }

        public static CrashReportEvent Create(IAppInfo appInfo, IEnvironment environment,
            string crashDescriptor, string crashType, string events, [CanBeNull] string contentType)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (environment == null) throw new ArgumentNullException(nameof(environment));
            if (crashDescriptor == null) throw new ArgumentNullException(nameof(crashDescriptor));
            if (crashType == null) throw new ArgumentNullException(nameof(crashType));
            if (events == null) throw new ArgumentNullException(nameof(events));

            // One UTC reading serves both the CrashTimeUtc property and the event timestamp, so
            // both refer to the same instant.
            var timestamp = DateTimeOffset.UtcNow;
            var parser = new MessageTemplateParser();
            var messageTemplate = parser.Parse(MessageFormat);
            // These names match the placeholders built in the static constructor, and their order
            // here does not matter. ContentType may be null.
            var properties = new[]
            {
                new LogEventProperty("CrashTimeUtc", new ScalarValue(timestamp.ToUnixTime().ToString())),
                new LogEventProperty("Process", new ScalarValue(appInfo.SpectatorName)),
                new LogEventProperty("Version", new ScalarValue(appInfo.Version)),
                new LogEventProperty("CrashDescriptor", new ScalarValue(crashDescriptor)),
                new LogEventProperty("OsBuildNumber", new ScalarValue(environment.OS)),
                new LogEventProperty("CrashType", new ScalarValue(crashType)),
                new LogEventProperty("Events", new ScalarValue(events)),
                new LogEventProperty("CountryOfResidence", new ScalarValue(environment.Localization.Region)),
                new LogEventProperty("ContentType", new ScalarValue(contentType)),
                new LogEventProperty("MarketplaceID", new ScalarValue(environment.DomainProvider.GetMarketplaceId())),
                new LogEventProperty("CrashDuplicateCount", new ScalarValue("1")),
            };

            var eventsHash = events.ToHashString();
            // ToLocalTime keeps the same instant but gives the event timestamp the local offset.
            var source = new CrashReportEvent(timestamp.ToLocalTime(), LogEventLevel.Fatal, null, messageTemplate, properties)
            {
                EventsHash = eventsHash
            };

            return source;
        }

        /// <summary>
        /// Wraps a name as a Serilog placeholder with the l format, which renders strings literally
        /// without quotes; for example, "Version" becomes "{Version:l}".
        /// </summary>
        private static string GetFormatName(string name)
        {
            return "{" + name + ":l}";
        }
    }
}
