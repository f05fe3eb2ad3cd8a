/*
 * A member-less abstract base for user-intent events, usable wherever an ICloudDriveEvent is
 * expected.
 */
using Amazon.CloudDrive.Services.Events;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public abstract class UserIntentEvent : ICloudDriveEvent
    {
    }
}
