/*
 * Pairs the update settings with an IncompatibilityReason describing an incompatible update. Both
 * values are fixed at construction, and only Settings is annotated NotNull.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class IncompatibleUpdateAvailableEvent : ICloudDriveEvent
    {
        public IncompatibleUpdateAvailableEvent([NotNull] IUpdateSettings settings, IncompatibilityReason reason)
        {
            Settings = settings;
            Reason = reason;
        }

        [NotNull]
        public IUpdateSettings Settings { get; }

        public IncompatibilityReason Reason { get; }
    }
}
