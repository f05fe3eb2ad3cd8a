/*
 * Sends logs for processing asynchronously and reports success as a boolean.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
  public interface IAmazonLogs
  {
    Task<bool> SendLogsForProcessing();
  }
}
