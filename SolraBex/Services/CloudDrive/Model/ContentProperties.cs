/*
 * Maps a JSON content-properties object onto typed fields, with optional image and video
 * sub-records that reuse the database record types. ContentDate is read through
 * InvalidDateTimeConverter instead of the default date handling and may be null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Infrastructure.Json;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ContentProperties
    {
        [JsonProperty("contentDate"), JsonConverter(typeof(InvalidDateTimeConverter))]
        public DateTimeOffset? ContentDate { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("image")]
        [CanBeNull]
        public NodeImageRecord Image { get; set; }

        [JsonProperty("video")]
        [CanBeNull]
        public NodeVideoRecord Video { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        /// <summary>
        /// Size and Version are not nullable, so a missing key leaves them at 0.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}
