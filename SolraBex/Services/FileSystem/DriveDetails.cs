/*
 * Describes one drive as a plain bag of settable properties: identifiers, volume and label,
 * protocol, display name, and system, external, removable and read-only flags, with no behaviour
 * or validation.
 */
using Newtonsoft.Json;

#pragma warning disable 1591

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class DriveDetails
    {
        public string ExternalDriveIdentifier { get; set; }

        public string Volume { get; set; }

        public string DriveProtocol { get; set; }

        public string FriendlyName { get; set; }

        public bool IsSystemDrive { get; set; }

        public bool IsExternal { get; set; }

        public bool IsRemovable { get; set; }

        public string VolumeLabel { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
