/*
 * A Serilog sink that renders each event with the supplied formatter into a string and writes it
 * to standard output.
 */
using Serilog.Core;
using System;
using System.IO;
using Serilog.Events;
using Serilog.Formatting;

namespace Serilog.Sinks.SystemConsole
{
    internal class ConsoleSink : ILogEventSink
    {
        private readonly ITextFormatter _textFormatter;

        public ConsoleSink(ITextFormatter textFormatter)
        {
            if (textFormatter == null) throw new ArgumentNullException(nameof(textFormatter));
            _textFormatter = textFormatter;
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));

            // Formatting into a StringWriter first means each event reaches Console.Out in a
            // single Write call.
            var stringWriter = new StringWriter();
            _textFormatter.Format(logEvent, stringWriter);
            Console.Out.Write(stringWriter.ToString());
        }
    }
}
