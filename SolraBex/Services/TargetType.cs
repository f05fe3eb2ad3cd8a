using System;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Enumeration;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Flags enum with power-of-two values so types can be combined; for example File | Folder
    /// equals 3. Unknown is 0, so it matches no flag test.
    /// </summary>
    [Flags]
    public enum TargetType
    {
        /// <summary>
        /// This TargetType indicates that the type cannot be determined for the item.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// This TargetType refers to local files.
        /// </summary>
        File = 1,

        /// <summary>
        /// This TargetType refers to local folders (which could refer to other photo library types).
        /// </summary>
        Folder = 2,

        /// <summary>
        /// This TargetType refers to a media album.
        /// </summary>
        Album = 4
    }
}
