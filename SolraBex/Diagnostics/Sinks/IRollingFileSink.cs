/*
 * A Serilog event sink that can also process a given set of log files asynchronously and report
 * success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog.Core;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
  internal interface IRollingFileSink : ILogEventSink
  {
    Task<bool> ProcessFilesAsync(IEnumerable<string> files);
  }
}
