/*
 * Holds a node's image metadata as one SQLite node_image row and as a JSON object whose keys match
 * the column names. JSON deserialization fills every field except NodeId, so a caller sets NodeId
 * before storing the record. The three date fields are read through InvalidDateTimeConverter
 * rather than the default JSON date handling.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Infrastructure.Json;
using Newtonsoft.Json;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive
{
    [ExcludeFromCodeCoverage]
    [Table("node_image")]
    public class NodeImageRecord
    {
        /// <summary>
        /// This is the primary key, so each node has at most one metadata row. JsonIgnore leaves it
        /// unset after deserialization, and it is never written out to JSON.
        /// </summary>
        [Column("node_id"), JsonIgnore, PrimaryKey]
        public string NodeId { get; set; }

        /// <summary>
        /// These are nullable, so a JSON object without height or width stays null instead of
        /// becoming 0.
        /// </summary>
        [Column("height"), JsonProperty("height")]
        public int? Height { get; set; }

        [Column("width"), JsonProperty("width")]
        public int? Width { get; set; }

        [Column("make"), JsonProperty("make")]
        public string Make { get; set; }

        [Column("model"), JsonProperty("model")]
        public string Model { get; set; }

        /// <summary>
        /// Exposure, aperture and similar values are kept as the strings received, with no numeric
        /// parsing on this class.
        /// </summary>
        [Column("isoSpeedRatings"), JsonProperty("isoSpeedRatings")]
        public string IsoSpeedRatings { get; set; }

        [Column("exposureTime"), JsonProperty("exposureTime")]
        public string ExposureTime { get; set; }

        [Column("apertureValue"), JsonProperty("apertureValue")]
        public string ApertureValue { get; set; }

        /// <summary>
        /// The converter is applied to this field and to DateTime and DateTimeDigitized; the other
        /// metadata fields use default JSON handling.
        /// </summary>
        [Column("dateTimeOriginal"), JsonProperty("dateTimeOriginal"), JsonConverter(typeof(InvalidDateTimeConverter))]
        public DateTimeOffset? DateTimeOriginal { get; set; }

        [Column("flash"), JsonProperty("flash")]
        public string Flash { get; set; }

        [Column("focalLength"), JsonProperty("focalLength")]
        public string FocalLength { get; set; }

        [Column("dateTime"), JsonProperty("dateTime"), JsonConverter(typeof(InvalidDateTimeConverter))]
        public DateTimeOffset? DateTime { get; set; }

        [Column("dateTimeDigitized"), JsonProperty("dateTimeDigitized"), JsonConverter(typeof(InvalidDateTimeConverter))]
        public DateTimeOffset? DateTimeDigitized { get; set; }

        [Column("software"), JsonProperty("software")]
        public string Software { get; set; }

        [Column("orientation"), JsonProperty("orientation")]
        public string Orientation { get; set; }

        [Column("colorSpace"), JsonProperty("colorSpace")]
        public string ColorSpace { get; set; }

        [Column("meteringMode"), JsonProperty("meteringMode")]
        public string MeteringMode { get; set; }

        [Column("exposureProgram"), JsonProperty("exposureProgram")]
        public string ExposureProgram { get; set; }

        [Column("exposureMode"), JsonProperty("exposureMode")]
        public string ExposureMode { get; set; }

        [Column("sharpness"), JsonProperty("sharpness")]
        public string Sharpness { get; set; }

        [Column("whiteBalance"), JsonProperty("whiteBalance")]
        public string WhiteBalance { get; set; }

        [Column("sensingMethod"), JsonProperty("sensingMethod")]
        public string SensingMethod { get; set; }

        /// <summary>
        /// These lowercase names appear exactly as written in both the column and the JSON key,
        /// unlike the camelCase names of the other fields.
        /// </summary>
        [Column("resolutionx"), JsonProperty("resolutionx")]
        public string ResolutionX { get; set; }

        [Column("resolutiony"), JsonProperty("resolutiony")]
        public string ResolutionY { get; set; }

        [Column("resolutionUnit"), JsonProperty("resolutionUnit")]
        public string ResolutionUnit { get; set; }

        [Column("gpsTimeStamp"), JsonProperty("gpsTimeStamp")]
        public string GpsTimeStamp { get; set; }

        /// <summary>
        /// The location is stored as a single string, not split into separate coordinates.
        /// </summary>
        [Column("location"), JsonProperty("location")]
        public string Location { get; set; }

        [Column("captureMode"), JsonProperty("captureMode")]
        public string CaptureMode { get; set; }
    }
}
