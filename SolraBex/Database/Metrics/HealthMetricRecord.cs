/*
 * Maps one counter value of a named health metric to a row of the SQLite table pmet, with its
 * time, an optional message and the log level as text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.Metrics
{
    [Table("pmet")]
    [ExcludeFromCodeCoverage] // There is no logic in this class
    public class HealthMetricRecord
    {
        [Column("timestamp")]
        public DateTimeOffset Timestamp { get; set; }
        [Column("metric")]
        public string? Metric { get; set; }
        [Column("counter")]
        public string? Counter { get; set; }
        [Column("value")]
        public long Value { get; set; }
        [Column("message")]
        public string? Message { get; set; }
        [Column("level")]
        public string? Level { get; set; }
    }
}
