/*
 * Event type with no data of its own, implementing ICloudDriveEvent.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Services.CloudDrive.Workers
{
    public class NearQuotaEvent : ICloudDriveEvent
    {
    }
}
