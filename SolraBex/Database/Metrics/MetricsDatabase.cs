/*
 * Keeps client health and business metrics in a local SQLite database and reads every row back.
 * The constructor settles the file path and opens it through the base class Init. Writers build
 * all record objects first and then make one insert call through Write or TransactionWrite, and
 * readers select whole tables inside Read. MigrateDatabase and EnsureSchemaMatchesAfterMigration
 * give the base class the schema steps for the three tables.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics;
using JetBrains.Annotations;
using SQLite;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.Database.Metrics
{
    public class MetricsDatabase : BaseDatabase, IMetricsDatabase
    {
        /// <summary>
        /// A null, empty or whitespace path falls back to MetricsDatabaseName under the app's
        /// database storage folder.
        /// </summary>
        public MetricsDatabase([NotNull] IAppInfo appInfo, [CanBeNull] string databasePath = null)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, MetricsDatabaseName);
            }

            // The InMemoryDatabase value goes to Init as it is, with no parent directory created
            // for it.
            if (databasePath != InMemoryDatabase)
            {
                // DirectoryInfo.Create does nothing when the folder already exists, so reopening
                // an existing database does not fail here.
                Directory.GetParent(databasePath).Create();
            }

            // Create lets SQLite make the file on first open, and ReadWrite allows the inserts
            // below.
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        public IReadOnlyCollection<HealthMetricRecord> GetAllHealthMetrics()
        {
            return Read(conn =>
            {
                // The table name comes from the attribute mapping rather than a literal, wrapped
                // in double quotes as an SQLite identifier. An empty table gives an empty
                // collection.
                var mapping = conn.GetMapping<HealthMetricRecord>()!;
                var values = conn.Query<HealthMetricRecord>($"select * from \"{mapping.TableName}\"");
                return new ReadOnlyCollection<HealthMetricRecord>(values);
            });
        }

        public IReadOnlyCollection<BusinessMetricRecord> GetAllBusinessMetrics()
        {
            return Read(conn =>
            {
                var mapping = conn.GetMapping<BusinessMetricRecord>()!;
                var values = conn.Query<BusinessMetricRecord>($"select * from \"{mapping.TableName}\"");
                return new ReadOnlyCollection<BusinessMetricRecord>(values);
            });
        }

        /// <summary>
        /// The level is stored by enum name, such as Information.
        /// </summary>
        public void AddHealthMetric([NotNull] string name,
            [NotNull] IDictionary<string, long> counters,
            string message = null,
            LogEventLevel level = LogEventLevel.Information)
        {
            // One row per counter. Counters {"a": 1, "b": 2} under the name "upload" become two
            // rows, with Counter "a" and "b". Now is read once per row, so rows from one call can
            // differ slightly in time. ToList builds every record before the database is touched.
            var records = counters.Select(counter => new HealthMetricRecord
            {
                Timestamp = DateTimeOffset.Now,
                Metric = name,
                Counter = counter.Key,
                Value = counter.Value,
                Message = message,
                Level = level.ToString()
            }).ToList();

            // All rows go to InsertAll in a single call. An empty dictionary passes an empty list.
            TransactionWrite(conn => conn.InsertAll(records));
        }

        public void AddBusinessMetric(IDictionary<BusinessMetricFields, object> fields)
        {
            // EventDay is the local date in yyyy-MM-dd form. Region starts as NA, and no field key
            // below changes it.
            var record = new BusinessMetricRecord
            {
                EventDay = DateTime.Now.ToString("yyyy-MM-dd"),
                Region = "NA"
            };

            // Keys with no case below are ignored. Unset string columns stay null and unset long
            // columns stay 0.
            foreach (var field in fields)
            {
                switch (field.Key)
                {
                    case BusinessMetricFields.CLIENT_ID:
                        record.ClientId = AsString(field.Value);
                        break;
                    case BusinessMetricFields.CLIENT_TAG:
                        record.ClientTag = AsString(field.Value);
                        break;
                    case BusinessMetricFields.CLIENT_VERSION:
                        record.ClientVersion = AsString(field.Value);
                        break;
                    case BusinessMetricFields.CUSTOMER_ID:
                        record.CustomerId = AsString(field.Value);
                        break;
                    case BusinessMetricFields.DEVICE_MODEL:
                        record.DeviceModel = AsString(field.Value);
                        break;
                    case BusinessMetricFields.DEVICE_PLATFORM:
                        record.DevicePlatform = AsString(field.Value);
                        break;
                    case BusinessMetricFields.DEVICE_SERIAL_NUMBER:
                        record.DeviceSerialNumber = AsString(field.Value);
                        break;
                    case BusinessMetricFields.DEVICE_VERSION:
                        record.DeviceVersion = AsString(field.Value);
                        break;
                    case BusinessMetricFields.END_DATETIME_UTC:
                        record.EndDatetimeUtc = AsString(field.Value);
                        break;
                    // Only EVENT_COUNT, FILE_DURATION and FILE_SIZE_BYTES go through AsLong, and
                    // every other handled key is stored as text.
                    case BusinessMetricFields.EVENT_COUNT:
                        record.EventCount = AsLong(field.Value);
                        break;
                    case BusinessMetricFields.EVENT_NAME:
                        record.EventName = AsString(field.Value);
                        break;
                    case BusinessMetricFields.EVENT_TAG:
                        record.EventTag = AsString(field.Value);
                        break;
                    case BusinessMetricFields.FILE_DURATION:
                        record.FileDuration = AsLong(field.Value);
                        break;
                    case BusinessMetricFields.FILE_EXTENSION:
                        record.FileExtension = AsString(field.Value);
                        break;
                    case BusinessMetricFields.FILE_SIZE_BYTES:
                        record.FileSizeBytes = AsLong(field.Value);
                        break;
                    case BusinessMetricFields.PAGE_NAME:
                        record.PageName = AsString(field.Value);
                        break;
                    case BusinessMetricFields.SESSION_ID:
                        record.SessionId = AsString(field.Value);
                        break;
                    case BusinessMetricFields.START_DATETIME_UTC:
                        record.StartDatetimeUtc = AsString(field.Value);
                        break;
                    case BusinessMetricFields.STATUS:
                        record.Status = AsString(field.Value);
                        break;
                }
            }

            Write(conn => conn.Insert(record));
        }

        private static string AsString(object value)
        {
            // A null value stays null rather than becoming an empty string.
            return value?.ToString();
        }

        private static long AsLong(object value)
        {
            if (value == null)
            {
                return 0;
            }
            try
            {
                // The value is converted from its text. The string "42" and the int 42 both give
                // 42, while "4.5" or "abc" throw FormatException and give 0. A number outside the
                // long range throws OverflowException, which is not caught here.
                return Convert.ToInt64(value.ToString());
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (InvalidCastException)
            {
                return 0;
            }
        }

        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            // Only a new database at version 0 has a step. It creates all three tables in one
            // migration and returns LatestDatabaseVersion. Any other starting version does nothing
            // here.
            if (fromVersion == 0)
            {
                migrate(conn =>
                {
                    conn.CreateTable<HealthMetricRecord>();
                    conn.CreateTable<BusinessMetricRecord>();
                    conn.CreateTable<SettingRecord>();
                    return LatestDatabaseVersion;
                });
            }
        }

        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            // Checks the columns of each of the three tables against its record class.
            EnsureColumnsMatch<HealthMetricRecord>(conn);
            EnsureColumnsMatch<BusinessMetricRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// If this number is raised without a matching branch in MigrateDatabase, existing
        /// databases have no step up to the new version.
        /// </summary>
        protected override int LatestDatabaseVersion => 1;
    }
}
