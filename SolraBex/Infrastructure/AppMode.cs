namespace Amazon.CloudDrive.Infrastructure {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Merged the different modes string into enum for well-defined.
    /// </summary>
    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AppMode {
        /// <summary>
        /// This is a flags enum, so modes combine bitwise. None is 0, and HasFlag(None) is true for
        /// every value.
        /// </summary>
        None = 0x0,
        Sync = 0x1,
        Backup = 0x2,
        /// <summary>
        /// All is 0x1 + 0x2 = 0x3, the same as Sync | Backup. Adding works only because the bits do
        /// not overlap.
        /// </summary>
        All = Sync + Backup
    }
}
