/*
 * Uploads one file and returns a success flag together with the HTTP request and response
 * messages.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Diagnostics
{
  public interface ILogUploader
  {
    Task<(bool result, HttpRequestMessage request, HttpResponseMessage response)> Upload(string fileToUpload);
  }
}
