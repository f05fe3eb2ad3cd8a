/*
 * JSON model for one photo or video node. It carries id, name, md5, size, path, flags, year, date
 * taken and content properties.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using CloudDrive.Model;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public class PhotoNode
    {
        [JsonProperty(PropertyName ="id")]
        public string NodeId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// Size and Year are not nullable, so a missing field leaves 0. DateTaken, by contrast,
        /// stays null.
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public long Size { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "coverPhoto")]
        public bool IsCoverPhoto { get; set; }

        [JsonProperty(PropertyName = "year")]
        public long Year { get; set; }

        [JsonProperty(PropertyName = "dateTaken")]
        public DateTimeOffset? DateTaken { get; set; }

        [JsonProperty(PropertyName = "video")]
        public bool IsVideo { get; set; }

        [JsonProperty(PropertyName = "image")]
        public bool IsImage { get; set; }

        [JsonProperty(PropertyName = "contentProperties")]
        public ContentProperties ContentProperties { get; set; }
    }
}
