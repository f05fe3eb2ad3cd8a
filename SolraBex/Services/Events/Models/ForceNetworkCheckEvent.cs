/*
 * Asks for a network check against the given request URI, which is stored unchanged and read-only.
 */
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class ForceNetworkCheckEvent : ICloudDriveEvent
    {
        public ForceNetworkCheckEvent([NotNull]Uri uri)
        {
            RequestUri = uri;
        }

        public Uri RequestUri { get; }
    }
}
