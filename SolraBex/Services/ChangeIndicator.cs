/*
 * Flags for which file properties changed; SystemFileIdentifier is DeviceNumber plus FileNumber
 * (0xC).
 */
namespace Amazon.CloudDrive.Services {
    using System;

    [Flags]
    public enum ChangeIndicator {
        None = 0x0,
        Size = 0x1,
        ModifiedDate = 0x2,
        DeviceNumber = 0x4,
        FileNumber = 0x8,
        SystemFileIdentifier = DeviceNumber + FileNumber
    }
}
