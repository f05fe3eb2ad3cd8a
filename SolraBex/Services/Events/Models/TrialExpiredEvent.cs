/*
 * Data-free marker event whose type alone conveys that the trial expired.
 */
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class TrialExpiredEvent : ICloudDriveEvent
    {
    }
}
