/*
 * Wraps a metric entry as a Serilog log event whose message template is parsed from the entry's
 * JSON.
 */
using System;
using System.Collections.Generic;
using Amazon.Client.Metrics.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NullGuard;
using Serilog.Events;
using Serilog.Parsing;

namespace Amazon.Client.Metrics.Serilog {
    public class MetricEntrySerilogEvent : LogEvent {
        static readonly JsonSerializerSettings JsonSettings;
        static readonly MessageTemplateParser Parser;

        protected MetricEntrySerilogEvent(MetricEntry metricEntry, DateTimeOffset timestamp, LogEventLevel level, Exception? exception, MessageTemplate messageTemplate, IEnumerable<LogEventProperty> properties)
            : base(timestamp, level, exception, messageTemplate, properties) {
        }

        public static MetricEntrySerilogEvent Fire(MetricEntry metricEntry, LogEventLevel level = LogEventLevel.Information) {
            if (metricEntry == null) {
                throw new ArgumentNullException(nameof(metricEntry), "[NullGuard] metricEntry is null.");
            }

            // Enums are written as their names and property names are kept as declared, following
            // the static settings.
            var rendered = JsonConvert.SerializeObject(metricEntry, JsonSettings);
            MessageTemplate template = Parser.Parse(rendered);

            // The timestamp is taken when the event is created, and no exception or properties are
            // attached.
            return new MetricEntrySerilogEvent(metricEntry, DateTimeOffset.Now, level, null, template, new LogEventProperty[0]);
        }

        static MetricEntrySerilogEvent() {
            // The settings and the parser are built once and shared by every call to Fire.
            JsonSettings = new JsonSerializerSettings();
            JsonSettings.Converters.Add(new StringEnumConverter { CamelCaseText = false });
            JsonSettings.ContractResolver = new DefaultContractResolver();

            Parser = new MessageTemplateParser();
        }
    }
}
