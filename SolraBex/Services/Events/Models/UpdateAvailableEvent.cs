/*
 * Announces an available update with its settings and a delay that is stored as AutoUpdateAfter.
 * The constructor's autoAutoUpdateAfter argument is copied directly into AutoUpdateAfter.
 */
using System;
using Amazon.CloudDrive.Infrastructure;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UpdateAvailableEvent : ICloudDriveEvent
    {
        public UpdateAvailableEvent([NotNull] IUpdateSettings settings, TimeSpan autoAutoUpdateAfter)
        {
            Settings = settings;
            AutoUpdateAfter = autoAutoUpdateAfter;
        }

        [NotNull]
        public IUpdateSettings Settings { get; }

        public TimeSpan AutoUpdateAfter { get; }
    }
}
