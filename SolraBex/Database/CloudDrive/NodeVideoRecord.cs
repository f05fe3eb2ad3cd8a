/*
 * Row type for the "node_video" table, keyed by node_id, that also serves as a JSON model. Each
 * property's column name and JSON name match, so a deserialized object can be stored without
 * renaming fields.
 */
namespace Amazon.CloudDrive.Database.CloudDrive
{
	using Newtonsoft.Json;
    using Amazon.CloudDrive.Infrastructure.Json;
    using SQLite;
    using System;
	using System.Text;
	using System.Diagnostics.CodeAnalysis;

	[Table("node_video")]
	[ExcludeFromCodeCoverage]
	public class NodeVideoRecord
	{
		/// <summary>
		/// The key is never read from or written to JSON, so it has to be assigned separately
		/// before the row is stored.
		/// </summary>
		[PrimaryKey, Column("node_id"), JsonIgnore]
		public string NodeId { get; set; }

		/// <summary>
		/// Numeric fields are nullable, so a value missing from the JSON stays null and is stored
		/// as NULL rather than zero.
		/// </summary>
		[Column("height"), JsonProperty("height")]
		public int? Height { get; set; }

		[Column("width"), JsonProperty("width")]
		public int? Width { get; set; }

		/// <summary>
		/// The date goes through InvalidDateTimeConverter instead of Json.NET's default date
		/// handling.
		/// </summary>
		[Column("creationDate"), JsonProperty("creationDate"), JsonConverter(typeof(InvalidDateTimeConverter))]
		public DateTimeOffset? CreationDate { get; set; }

		/// <summary>
		/// Duration, like Rotate below, is kept as text rather than parsed into a number.
		/// </summary>
		[Column("duration"), JsonProperty("duration")]
		public string Duration { get; set; }

		[Column("videoCodec"), JsonProperty("videoCodec")]
		public string VideoCodec { get; set; }

		[Column("videoBitrate"), JsonProperty("videoBitrate")]
		public double? VideoBitrate { get; set; }

		[Column("videoFrameRate"), JsonProperty("videoFrameRate")]
		public double? VideoFrameRate { get; set; }

		[Column("audioCodec"), JsonProperty("audioCodec")]
		public string AudioCodec { get; set; }

		[Column("audioBitrate"), JsonProperty("audioBitrate")]
		public double? AudioBitrate { get; set; }

		[Column("audioSampleRate"), JsonProperty("audioSampleRate")]
		public double? AudioSampleRate { get; set; }

		[Column("audioChannels"), JsonProperty("audioChannels")]
		public int? AudioChannels { get; set; }

		[Column("audioChannelLayout"), JsonProperty("audioChannelLayout")]
		public string AudioChannelLayout { get; set; }

		[Column("bitrate"), JsonProperty("bitrate")]
		public double? Bitrate { get; set; }

		[Column("rotate"), JsonProperty("rotate")]
		public string Rotate { get; set; }

		[Column("location"), JsonProperty("location")]
		public string Location { get; set; }

		[Column("title"), JsonProperty("title")]
		public string Title { get; set; }

		[Column("make"), JsonProperty("make")]
		public string Make { get; set; }

		[Column("model"), JsonProperty("model")]
		public string Model { get; set; }

		[Column("encoder"), JsonProperty("encoder")]
		public string Encoder { get; set; }
	}
}
