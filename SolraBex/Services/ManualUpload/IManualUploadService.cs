/*
 * Retries the errored manual uploads of a schedule id, and offers a separate RetryIOSDeduped pass.
 */
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public interface IManualUploadService
    {
        void RetryErrored(string scheduleId);
        void RetryIOSDeduped();
    }
}
