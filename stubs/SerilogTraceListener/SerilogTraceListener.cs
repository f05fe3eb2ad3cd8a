// Stand-in for the SerilogTraceListener package (not served by the package registry).
// Forwards System.Diagnostics trace output to Serilog's static Log.Logger. It sits in the global
// namespace because App.cs names it bare, without a using.
using System.Diagnostics;
using System.Text;
using Serilog;
using Serilog.Events;

public class SerilogTraceListener : TraceListener
{
    private const string Template = "{TraceMessage:l}";
    private readonly StringBuilder _pending = new StringBuilder();

    public override void Write(string message)
    {
        lock (_pending)
        {
            _pending.Append(message);
        }
    }

    public override void WriteLine(string message)
    {
        string line;
        lock (_pending)
        {
            line = _pending.Append(message).ToString();
            _pending.Clear();
        }
        Log.Logger.Write(LogEventLevel.Debug, Template, line);
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
        {
            return;
        }
        Log.Logger.ForContext("TraceSource", source).Write(ToLevel(eventType), Template, message);
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
    {
        TraceEvent(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args));
    }

    private static LogEventLevel ToLevel(TraceEventType eventType)
    {
        switch (eventType)
        {
            case TraceEventType.Critical:
                return LogEventLevel.Fatal;
            case TraceEventType.Error:
                return LogEventLevel.Error;
            case TraceEventType.Warning:
                return LogEventLevel.Warning;
            case TraceEventType.Information:
                return LogEventLevel.Information;
            case TraceEventType.Verbose:
                return LogEventLevel.Verbose;
            default:
                return LogEventLevel.Debug;
        }
    }
}
