/*
 * Plain data holder for one device record: identity, name, platform, class and status strings,
 * creation and modification times, and a dictionary from string keys to timestamps kept as
 * osVersionHistory.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class Device
    {
        public Dictionary<string, DateTimeOffset> osVersionHistory { get; set; }

        public DateTimeOffset lastModifiedTime { get; set; }

        public DateTimeOffset creationTime { get; set; }

        public string deviceClass { get; set; }

        public string deviceFriendlyName { get; set; }

        public string devicePlatform { get; set; }

        public string deviceId { get; set; }

        public string deviceStatus { get; set; }
    }
}
