/*
 * Request states with implicit values 0 to 2, so NotRequested is the default.
 */
namespace Amazon.CloudDrive.Services.Schedules
{
    public enum ScanRequestState
    {
        NotRequested,
        Queued,
        Dequeued
    }
}
