using System;
using Serilog.Configuration;
using Serilog.Events;
using Amazon.Diagnostics.Spectator.Shared.Sinks;
using Serilog.Core;

namespace Serilog.Sinks.SystemConsole
{
    /// <summary>
    /// Adds the WriteTo.Console() extension method to <see cref="LoggerConfiguration"/>.
    /// </summary>
    public static class ConsoleExtensions
    {
        // Default output template for message logging.
        private const string DefaultOutputTemplate = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}";

        /// <summary>
        /// Adds a sink that writes log events to the console/stdout.
        /// </summary>
        /// <param name="sinkConfiguration">Logger sink configuration.</param>
        /// <param name="restrictedToMinimumLevel">The minimum log event level required
        /// in order to write an event to the sink.</param>
        /// <param name="outputTemplate">A message template describing the format used to write to the sink.
        /// the default is <code>"[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}"</code>.</param>
        /// <returns>Configuration object allowing method chaining.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="sinkConfiguration"/> is <code>null</code></exception>
        /// <exception cref="ArgumentNullException">When <paramref name="outputTemplate"/> is <code>null</code></exception>
        public static LoggerConfiguration Console(
            this LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
            string outputTemplate = DefaultOutputTemplate,
            IFormatProvider formatProvider = null)
        {
            // These checks throw before any formatter is built, so a bad call leaves the
            // configuration untouched.
            if (sinkConfiguration == null) throw new ArgumentNullException(nameof(sinkConfiguration));
            if (outputTemplate == null) throw new ArgumentNullException(nameof(outputTemplate));

            // The custom text formatter is shared with the file sink, so the output template is
            // read the same way in both places.
            var formatter = new AmazonTextFormatter(outputTemplate, formatProvider);
            return sinkConfiguration.Sink(new ConsoleSink(formatter), restrictedToMinimumLevel) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Serilog.LoggerConfiguration Serilog.Sinks.SystemConsole.ConsoleExtensions::Console(Serilog.Configuration.LoggerSinkConfiguration,Serilog.Events.LogEventLevel,System.String,System.IFormatProvider)' is null.");
        }
    }
}
