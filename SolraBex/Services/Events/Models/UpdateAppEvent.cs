/*
 * A user-intent event requesting an app update with the given update settings, which are stored
 * unchanged and read-only.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public sealed class UpdateAppEvent : UserIntentEvent
    {
        public UpdateAppEvent([NotNull] IUpdateSettings settings)
        {
            Settings = settings;
        }

        [NotNull]
        public IUpdateSettings Settings { get; }
    }
}
