using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.AutoFixError
{
    /// <summary>
    /// Returns whether the record's error was fixed so it can be retried; the existing summary says
    /// it throws otherwise.
    /// </summary>
    public interface IAutoFixErrorService
    {
        /// <summary>
        /// Tries to fix the error and retry, otherwise throws.
        /// </summary>
        /// <param name="record"></param>
        bool TryFixError(UploadRecord record);
    }
}
