/*
 * Renders Serilog log events as text from an output template parsed once in the constructor.
 * Format walks the template tokens in order: literal text is written as is, Level is written from
 * a fixed table of names, and a property holding a string is wrapped in LiteralStringValue so it
 * is written without the quotes Serilog adds to string scalars. Other properties render through
 * Serilog's own token rendering, and template properties the event lacks produce no output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Serilog.Parsing;

namespace Amazon.Diagnostics.Spectator.Shared.Sinks
{
    /// <summary>
    /// This formatter is the same as serilog Serilog.Formatting.Display.MessageTemplateTextFormatter,
    /// except that it does not do any additional processing of the propertyValue such as converting
    /// properties to source code. This formatter also supports CanbeNull outputTemplate and formatProvider arguments.
    /// </summary>
    public class AmazonTextFormatter : ITextFormatter
    {
        /// <summary>
        /// Information and Warning get a leading space so they match the five characters of Debug,
        /// Error and Fatal; Verbose stays at seven.
        /// </summary>
        private static readonly IDictionary<LogEventLevel, string> Levels = new Dictionary<LogEventLevel, string>
        {
            [LogEventLevel.Verbose] = "Verbose",
            [LogEventLevel.Debug] = "Debug",
            [LogEventLevel.Information] = " Info",
            [LogEventLevel.Warning] = " Warn",
            [LogEventLevel.Error] = "Error",
            [LogEventLevel.Fatal] = "Fatal"
        };

        private readonly IFormatProvider _formatProvider;
        private readonly MessageTemplate _outputTemplate;

        public AmazonTextFormatter([NotNull] string outputTemplate, [CanBeNull] IFormatProvider formatProvider)
        {
            if (outputTemplate == null)
            {
                throw new ArgumentNullException(nameof(outputTemplate));
            }

            // Parsing here means each Format call only walks the cached tokens.
            _outputTemplate = new MessageTemplateParser().Parse(outputTemplate);
            _formatProvider = formatProvider;
        }

        /// <summary>
        ///     Format the log event into the output.
        /// </summary>
        /// <param name="logEvent">The event to format.</param>
        /// <param name="output">The output.</param>
        /// <exception cref="Exception">Thrown if the event cannot be formatted.</exception>
        public void Format(LogEvent logEvent, TextWriter output)
        {
            if (logEvent == null)
            {
                throw new ArgumentNullException(nameof(logEvent));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            // Serilog adds its built-in output properties, such as Message, Timestamp and NewLine,
            // to the event's own properties, so the template can name them.
            var properties = OutputProperties.GetOutputProperties(logEvent);
            foreach (var token in _outputTemplate.Tokens)
            {
                if (!(token is PropertyToken propertyToken))
                {
                    // This is a non-property token, render directly
                    token.Render(properties, output, _formatProvider);
                    continue;
                }

                // Level is handled before the property lookup, so any format in the template is
                // ignored: {Level:u3} still writes " Warn" for a warning.
                if (propertyToken.PropertyName == "Level")
                {
                    output.Write(Levels[logEvent.Level]);
                    continue;
                }

                // A template property the event lacks writes nothing, not even the placeholder
                // text.
                if (properties.TryGetValue(propertyToken.PropertyName, out var propertyValue))
                {
                    // Only scalar strings are rewrapped; numbers, dates and structured values keep
                    // Serilog's own rendering.
                    if (propertyValue is ScalarValue scalarPropertyValue && scalarPropertyValue.Value is string)
                    {
                        // Format this property directly
                        var sourceProperties =
                            new Dictionary<string, LogEventPropertyValue>
                            {
                                [propertyToken.PropertyName] = new LiteralStringValue((string) scalarPropertyValue.Value)
                            };

                        // Rendering against a one-entry dictionary lets the token find the
                        // LiteralStringValue under its own name, so the token's format string
                        // reaches LiteralStringValue.Render.
                        token.Render(sourceProperties, output, _formatProvider);
                    }
                    else
                    {
                        token.Render(properties, output, _formatProvider);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds a string and writes it without quoting or escaping.
    /// </summary>
    internal class LiteralStringValue : LogEventPropertyValue
    {
        private readonly string _value;

        public LiteralStringValue(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _value = value;
        }

        public override void Render(TextWriter output, string format = null, IFormatProvider formatProvider = null)
        {
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            var value = _value;
            // Only "u" and "w" change the text, to invariant upper or lower case: with "u",
            // "ready" is written as "READY"; any other format writes the string unchanged.
            if (format != null)
            {
                switch (format)
                {
                    case "u":
                        value = _value.ToUpperInvariant();
                        break;
                    case "w":
                        value = _value.ToLowerInvariant();
                        break;
                }
            }

            output.Write(value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Two instances are equal when their strings match ordinally, consistent with
            // GetHashCode hashing the same string.
            return obj is LiteralStringValue lsv && Equals(_value, lsv._value);
        }

        public override int GetHashCode() => _value.GetHashCode();
    }
}
