/*
 * Holds one row per setting name in the settings table, because name is the primary key. The type
 * and the value are both stored as text.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database
{
    [Table("settings")]
    [ExcludeFromCodeCoverage] // There is no logic in this class
    public class SettingRecord
    {
        [Column("name"), PrimaryKey]
        public string? Name { get; set; }
        [Column("type")]
        public string? Type { get; set; }
        [Column("value")]
        public string? Value { get; set; }
    }
}
