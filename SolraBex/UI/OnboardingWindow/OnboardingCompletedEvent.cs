/*
 * An event type with no data members, usable wherever an ICloudDriveEvent is expected.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public class OnboardingCompletedEvent : ICloudDriveEvent
    {
    }
}
