/*
 * A parallel enumerator of upload Slots that can also be told to stop enumerating.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public interface IManualUploadContext : IParallelEnumerator<Slot>
    {
        void StopEnumerating();
    }
}
