/*
 * Downloads chosen cloud nodes by id into a local path and retries errored downloads. It reports
 * whether enumeration is running and lets callers cancel, returning a bool.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    public interface IManualDownloadService
    {
        Task DownloadNodes(string[] nodeIds, string localPath);
        void RetryErrored();
        bool IsEnumerating { get; }
        bool Cancel();
    }
}
