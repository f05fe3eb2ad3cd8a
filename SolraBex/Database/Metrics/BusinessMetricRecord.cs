/*
 * Maps one client event row of the SQLite table cd_client_events. Each property is bound by
 * attribute to a snake_case column, so a property name can differ from its column, as with
 * FileExtension stored in extension and StartDatetimeUtc in start_time_utc. String columns are
 * nullable and stay null when no value is supplied, while the three long columns hold 0 instead.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.Metrics
{
    [Table("cd_client_events")]
    [ExcludeFromCodeCoverage] // There is no logic in this class
    public class BusinessMetricRecord
    {
        /// <summary>
        /// The day and both timestamps are text, not dates. MetricsDatabase writes event_day as
        /// yyyy-MM-dd, and the two times keep whatever text the caller passed.
        /// </summary>
        [Column("event_day")]
        public string? EventDay { get; set; }
        [Column("start_time_utc")]
        public string? StartDatetimeUtc { get; set; }
        [Column("end_time_utc")]
        public string? EndDatetimeUtc { get; set; }
        [Column("customer_id")]
        public string? CustomerId { get; set; }
        [Column("session_id")]
        public string? SessionId { get; set; }
        [Column("client_id")]
        public string? ClientId { get; set; }
        [Column("client_version")]
        public string? ClientVersion { get; set; }
        [Column("client_tag")]
        public string? ClientTag { get; set; }
        [Column("page_name")]
        public string? PageName { get; set; }
        [Column("event_name")]
        public string? EventName { get; set; }
        [Column("event_tag")]
        public string? EventTag { get; set; }
        [Column("event_count")]
        public long EventCount { get; set; }
        [Column("status")]
        public string? Status { get; set; }
        [Column("extension")]
        public string? FileExtension { get; set; }
        [Column("device_platform")]
        public string? DevicePlatform { get; set; }
        [Column("device_version")]
        public string? DeviceVersion { get; set; }
        [Column("device_model")]
        public string? DeviceModel { get; set; }
        [Column("device_serial_number")]
        public string? DeviceSerialNumber { get; set; }
        [Column("region")]
        public string? Region { get; set; }
        /// <summary>
        /// A missing size or duration is stored as 0, the same as a real zero.
        /// </summary>
        [Column("file_size_bytes")]
        public long FileSizeBytes { get; set; }
        [Column("file_duration")]
        public long FileDuration { get; set; }
    }
}
