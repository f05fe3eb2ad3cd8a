using System.Diagnostics;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Forwards Trace and Debug output to the Serilog logger current at the time of writing.
    /// </summary>
    public class SerilogTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            Log.Logger.Debug("{TraceMessage:l}", message);
        }

        public override void WriteLine(string message)
        {
            Log.Logger.Debug("{TraceMessage:l}", message);
        }
    }
}
