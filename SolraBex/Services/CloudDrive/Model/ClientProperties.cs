/*
 * Maps the JSON keys dateCreated and dateUpdated onto nullable timestamps, so a missing or null
 * value leaves the property null instead of a default date.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ClientProperties
    {
        [JsonProperty("dateCreated")]
        public DateTimeOffset? DateCreated { get; set; }

        [JsonProperty("dateUpdated")]
        public DateTimeOffset? DateUpdated { get; set; }
    }
}
