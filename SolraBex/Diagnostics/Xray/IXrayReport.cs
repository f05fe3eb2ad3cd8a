/*
 * Builds report data asynchronously as a sequence of JSON objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
  public interface IXrayReport
  {
    Task<IEnumerable<JObject>> CreateReportData();
  }
}
