/*
 * Keeps the schedules and settings tables of a per-customer SQLite file, creates and migrates the
 * schema, and offers row-level reads and writes of schedule records. The constructor works out the
 * file path, makes its folder, and calls Init with read-write and create flags. The migration
 * hooks overridden below move older files to LatestDatabaseVersion and then check the resulting
 * columns. Every public operation hands a lambda over a SQLiteConnection to the base Read, Write
 * or TransactionWrite helper together with its own method name, so connections are only used
 * inside those helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SQLite;
using System.IO;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public class SchedulesDatabase : BaseDatabase, ISchedulesDatabase
    {
        /// <summary>
        /// Only the bare file name; customerInfo turns it into the per-customer name, which is
        /// joined to appInfo.DatabaseStoragePath.
        /// </summary>
        private const string DatabaseName = "schedules.db";


        /// <summary>
        /// A null or whitespace databasePath selects the default per-customer location; passing the
        /// InMemoryDatabase value skips folder creation.
        /// </summary>
        public SchedulesDatabase(IAppInfo appInfo, ICustomerInfo customerInfo, string databasePath = null)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (customerInfo == null) throw new ArgumentNullException(nameof(customerInfo));

            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customerInfo.GetCustomerDatabaseFileName(DatabaseName));
            }

            if (databasePath != InMemoryDatabase)
            {
                // The parent folder must exist before the Create open flag can make a new file;
                // DirectoryInfo.Create does nothing when the folder is already there.
                Directory.GetParent(databasePath).Create();
            }

            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        protected override int LatestDatabaseVersion => 2;

        /// <summary>
        /// Each lambda gets a connection and returns the schema version it has reached; the switch
        /// picks the single step for the file's current version.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            switch (fromVersion)
            {
                // A new file gets both tables from the current record mappings, which already
                // include last_deep_scan_time, so it goes straight to version 2.
                case 0:
                    migrate(conn =>
                    {
                        conn.CreateTable<SettingRecord>();
                        conn.CreateTable<ScheduleRecord>();
                        // Both steps return LatestDatabaseVersion rather than a fixed number, so
                        // raising that constant makes each of them report the new version too.
                        return LatestDatabaseVersion;
                    });
                    break;
                // A version 1 file lacks only the deep-scan column; existing rows read 0 through
                // the column default.
                case 1:
                    migrate(conn =>
                    {
                        conn.Execute("alter table schedules add column last_deep_scan_time bigint default 0");
                        return LatestDatabaseVersion;
                    });
                    break;
                // Files already at version 2, or any other value, are left unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs whichever migration path was taken, comparing the columns of both tables with their
        /// record mappings.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<ScheduleRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// updateRecord picks UPDATE by primary key or INSERT; success means exactly one row was
        /// affected, so an UPDATE of an id not in the table returns false.
        /// </summary>
        public bool SaveScheduleRecord(IScheduleRecord record, bool updateRecord)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            bool affected = Write(conn =>
            {
                var saved = false;
                if(updateRecord)
                {
                    saved = conn.Update(record) == 1;
                }
                else
                {
                    saved = conn.Insert(record) == 1;
                }

                return saved;

            }, 10, nameof(SaveScheduleRecord));

            return affected;
        }

        public void UpdateExternalDrivePath(string scheduleId, string oldSchedulePath, string newSchedulePath)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));
            if (oldSchedulePath == null) throw new ArgumentNullException(nameof(oldSchedulePath));
            if (newSchedulePath == null) throw new ArgumentNullException(nameof(newSchedulePath));

            TransactionWrite(conn =>
            {
                // Only the local_path of the single row with this id changes.
                conn.Execute("update schedules set local_path = ? where id = ?;", newSchedulePath, scheduleId);
                return true;
            }, 10, nameof(UpdateExternalDrivePath));
        }

        public void UpdateExternalDriveIdentifier(string oldExternalDriveId, string newExternalDriveId)
        {
            if (oldExternalDriveId == null) throw new ArgumentNullException(nameof(oldExternalDriveId));
            if (newExternalDriveId == null) throw new ArgumentNullException(nameof(newExternalDriveId));

            TransactionWrite(conn =>
            {
                // Relabels every schedule carrying the old identifier in one statement; when none
                // match, nothing changes and no error is raised.
                conn.Execute("update schedules set drive_identifier = ? where drive_identifier = ?;", newExternalDriveId, oldExternalDriveId);
                return true;
            }, 10, nameof(UpdateExternalDriveIdentifier));
        }

        public void AddExternalDriveIdentifier(IEnumerable<IScheduleRecord> schedules, string externalDriveId)
        {
            if (schedules == null) throw new ArgumentNullException(nameof(schedules));
            if (externalDriveId == null) throw new ArgumentNullException(nameof(externalDriveId));

            TransactionWrite(conn =>
            {
                // With three schedules this builds "?,?,?" and the argument array
                // [externalDriveId, id1, id2, id3], the drive id filling the first placeholder in
                // the SET clause.
                var scheduleIds = schedules.Select(x => x.ScheduleId).ToList();
                var placeholders = String.Join(",", scheduleIds.Select(x => "?"));
                var args = new List<object> { externalDriveId };
                args.AddRange(scheduleIds);
                conn.Execute("update schedules set drive_identifier = ? where id in (" + placeholders + ");", args.ToArray());
                return true;
            }, 10, nameof(AddExternalDriveIdentifier));
        }


        public bool DeleteScheduleRecord(IScheduleRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            // True only when exactly one row was deleted; an id with no row gives false.
            return TransactionWrite(conn => conn.Execute("delete from schedules where id = ?", record.ScheduleId) == 1, 10, nameof(DeleteScheduleRecord));
        }

        public IEnumerable<IScheduleRecord> GetAllSchedules()
        {
            // Returns the table query unenumerated; SchedulesManager's constructor walks it to
            // fill its cache.
            TableQuery<ScheduleRecord> records = Read(conn => conn.Table<ScheduleRecord>(), 10, nameof(GetAllSchedules));
            // A null query result becomes an InvalidOperationException instead of a null return.
            return records ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.IScheduleRecord> Amazon.CloudDrive.Database.ManualUpload.SchedulesDatabase::GetAllSchedules()' is null.");
        }

        [CanBeNull]
        public IScheduleRecord Find(string scheduleId)
        {
            if (scheduleId == null) throw new ArgumentNullException(nameof(scheduleId));

            // Primary-key lookup; returns null when no row has this id.
            return Read(conn => conn.Find<ScheduleRecord>(scheduleId), 10, nameof(Find));
        }

        public bool UpdateSchedulePauseState(IScheduleRecord record, bool toPause)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

            var result = Write<bool>(conn =>
            {
                // True when at least one row changed, so an unknown id returns false.
                return conn.Execute("update schedules set paused = ? where id = ?", toPause, record.ScheduleId) > 0;
            }, 10, nameof(UpdateSchedulePauseState));

            return result;
        }

        public bool UpdateSchedulesPauseState(bool toPause)
        {
            // Sets the flag on every row; an empty table returns false.
            return Write<bool>(conn => conn.Execute("update schedules set paused = ?", toPause) > 0, 10, nameof(UpdateSchedulesPauseState));
        }
    }
}
