/*
 * Keeps the local SQLite store of upload state: the uploads table holds one row per file or folder
 * to send to a cloud destination, the backup table mirrors rows for scheduled folder backups, and
 * upload_parts tracks the pieces of multipart uploads. Callers move rows through TransferStatus
 * values with SetProcessing, UpdateStatus, ResetToWaiting and the retry, skip, suspend and cancel
 * methods; statuses below FinalizedTransferStatusStartValue count as unfinished, and most queries
 * filter on that. When an upload row belongs to a backup schedule, the backup row with the same
 * full path is updated inside the same transaction and change events are published.
 * MigrateDatabase walks a stored schema version up one step at a time, and
 * EnsureSchemaMatchesAfterMigration checks the result against the mapped record types. The
 * multipart helpers wrap their work in Safe, so their failures come back as null instead of
 * exceptions.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ManualUpload;
using Autofac;
using JetBrains.Annotations;
using Serilog.Events;
using Splat;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Text;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    /// <summary>
    /// Stores upload records for copying files to Cloud Drive
    /// </summary>
    /// <seealso cref="Amazon.CloudDrive.Database.BaseDatabase" />
    public class ManualUploadDatabase : TransferDatabase, IMultipartDatabase, IManualUploadDatabase, ITransferDatabase, IAutoSaveDatabase
    {
        /// <summary>
        /// The rows with the following statuses are considered finalized.
        /// </summary>
        public static readonly TransferStatus FinalizedTransferStatusStartValue = TransferStatus.Completed;
        private readonly IAppSettings _appSettings;
        private readonly IEventService _eventService;
        private readonly ITransferEventService _transferEventService;
        private readonly IBackupEventService _backupEventService;
        private readonly INodeService _nodeService;
        private readonly Mutable<ISchedulesManager> _schedulesManager;
        private readonly IClock _clock;
        /// <summary>
        /// Backoff used by UpdateStatus when a row moves to Completing for any reason other than
        /// PendingNodeCompleting. The settings are passed to the strategy as functions, so it reads
        /// them through these lambdas instead of holding numbers fixed at construction time.
        /// </summary>
        private readonly ExponentialBackoffStrategy _waitForResumeCompletionBackoffStrategy;
        /// <summary>
        /// Backoff chosen by UpdateStatus only when the new status is Completing with reason
        /// PendingNodeCompleting. In that case the retry count also rises by one on each call, so
        /// each call asks GetBackOff for a longer wait.
        /// </summary>
        private readonly ExponentialBackoffStrategy _pendingNodeNeedsCompletionBackoffStrategy;
        /// <summary>
        /// Base name passed to customerInfo.GetCustomerDatabaseFileName when no path is given, so
        /// each customer gets a separate file under the storage directory.
        /// </summary>
        const string DatabaseName = "uploads.db";
   
        /// <summary>
        /// Matches a backup row when its full path (schedule_path, separator, relative_path, with
        /// trailing separators trimmed) equals the given directory, or when the same join over
        /// relative_parent_path does. The seven placeholders are the schedule id, then separator,
        /// separator and directory for the row's own path, then separator, separator and directory
        /// for its parent's path.
        /// </summary>
        const string ImmediateChildrenRecordsBaseQuery = @"select * from backup
                                                                    where schedule_id = ?
                                                                    and (rtrim(schedule_path || ? || relative_path, ?) = ?
                                                                         or rtrim(schedule_path || ? || relative_parent_path, ?) = ?)";

        /// <summary>
        /// Returns the parts recorded for one node and upload id, optionally only those in one
        /// status. The status goes into the SQL text as its integer value, while the node and
        /// upload ids are bound as parameters. Any exception is logged and turned into null by
        /// Safe, so a null result means the read failed.
        /// </summary>
        [CanBeNull]
        public IReadOnlyCollection<MultipartUploadRecord> GetAllParts([NotNull]string nodeId, [NotNull]string uploadId, TransferStatus? status = null) => Safe(nameof(GetSpecificPart), () => Read(conn =>
        {
            var tableName = conn.GetMapping<MultipartUploadRecord>().TableName;
            var queryString = $@"
                    select * from {tableName}
                    where node_id = ?
                    and upload_id = ?";

            if (status.HasValue)
            {
                queryString += $"and status = {(int) status.Value}";
            }

            return conn.Query<MultipartUploadRecord>(queryString, nodeId, uploadId).AsReadOnly();
        }, 10, nameof(GetAllParts)));

        /// <summary>
        /// Looks up a single part by node id, upload id and part number; null when no such part
        /// exists or when the query throws and Safe swallows the exception.
        /// </summary>
        [CanBeNull]
        public MultipartUploadRecord GetSpecificPart([NotNull]string nodeId, [NotNull]string uploadId, int partId) => Safe(nameof(GetSpecificPart), () => Read(conn => conn.Table<MultipartUploadRecord>().Where(x => x.NodeId == nodeId && x.UploadId == uploadId && x.PartId == partId).FirstOrDefault()));

        /// <summary>
        /// Upserts one part keyed by node id, upload id and part id. Returns true when exactly one
        /// row was written, false when the insert or update touched no row, and null when Safe
        /// caught an exception.
        /// </summary>
        [CanBeNull]
        public bool? SaveMultipartUploadRecord([NotNull] MultipartUploadRecord record) => Safe(nameof(SaveMultipartUploadRecord), () =>
        {
            var result = TransactionWrite(conn =>
            {
                var existingRecord = conn.Table<MultipartUploadRecord>().Where(x =>
                    record.NodeId == x.NodeId && record.UploadId == x.UploadId &&
                    record.PartId == x.PartId).FirstOrDefault();

                int retval;
                if (existingRecord != null)
                {
                    // Copying the stored row's primary key onto the passed record makes Update,
                    // which goes by primary key, overwrite that row instead of missing it; the
                    // caller's record object is changed as a side effect.
                    record.Id = existingRecord.Id;
                    retval = conn.Update(record);
                }
                else
                {
                    retval = conn.Insert(record);
                }

                return retval == 1;
            });
            return result;
        });

        /// <summary>
        /// Deletes by the record's primary key; true only when exactly one row was removed, null
        /// when an exception was caught.
        /// </summary>
        [CanBeNull]
        public bool? DeleteMultipartUploadRecord([NotNull] MultipartUploadRecord record) => Safe(nameof(DeleteMultipartUploadRecord), () =>
        {
            return TransactionWrite(conn => conn.Delete(record) == 1);
        });

        /// <summary>
        /// Removes every part of one node's upload in a transaction and returns how many rows went,
        /// or null if the delete threw.
        /// </summary>
        [CanBeNull]
        public int? DeleteAllParts([NotNull] string nodeId, [NotNull] string uploadId) => Safe(nameof(DeleteAllParts), () =>
        {
            var retval = TransactionWrite(conn =>
                conn.Table<MultipartUploadRecord>().Where(x => x.NodeId == nodeId && x.UploadId == uploadId).Delete());
            return retval;
        });

        /// <summary>
        /// Drops parts whose upload id no longer appears on any upload row, such as parts left
        /// behind after their upload rows were deleted. Returns the deleted count, or null on an
        /// exception.
        /// </summary>
        public int? DeleteObsoleteParts() => Safe(nameof(DeleteObsoleteParts), () => { return TransactionWrite(conn =>
        {
            var partsTableName = conn.GetMapping<MultipartUploadRecord>().TableName;
            var uploadsTableName = conn.GetMapping<UploadRecord>().TableName;
            // The IS NOT NULL in the subquery matters: under SQL rules a NOT IN test against a
            // list that contains NULL is never true, so one upload row without an upload id would
            // otherwise stop every part from being deleted.
            return conn.Execute($@"
                        DELETE FROM { partsTableName } WHERE upload_id NOT IN (SELECT upload_id FROM { uploadsTableName } WHERE upload_id IS NOT NULL)
                     ");
        }); });

        /// <summary>
        /// Runs the action and, if it throws, logs the exception under the action's name, writes a
        /// crash log in the database category and returns default(T). For the nullable result types
        /// used in this class that default is null, which callers have to treat as failure.
        /// </summary>
        private static T Safe<T>(string actionName, Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                App.Logger.Error($"[{actionName}] - Exception occurred: {e}");
                App.WriteCrashLog(HealthMetrics.Crash.Database, e, null);
                return default(T);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManualUploadDatabase" /> class.
        /// </summary>
        /// <param name="appSettings">The application settings.</param>
        /// <param name="appInfo">The application information.</param>
        /// <param name="customerInfo">The customer information.</param>
        /// <param name="eventService">The event service.</param>
        /// <param name="transferEventService">The transfer event service.</param>
        /// <param name="backupEventService">The backup event service.</param>
        /// <param name="nodeService">The node service.</param>
        /// <param name="schedulesManager">The schedules manager.</param>
        /// <param name="clock">A clock.</param>
        /// <param name="databasePath">The database path.</param>
        /// <exception cref="System.ArgumentNullException">
        /// appSettings
        /// or
        /// appInfo
        /// or
        /// customerInfo
        /// or
        /// eventService
        /// or
        /// transferEventService
        /// or
        /// backupEventService
        /// or
        /// nodeService
        /// or
        /// schedulesManager
        /// or
        /// clock
        /// </exception>
        public ManualUploadDatabase(IAppSettings appSettings, IAppInfo appInfo, ICustomerInfo customerInfo, IEventService eventService, ITransferEventService transferEventService, IBackupEventService backupEventService, INodeService nodeService, Mutable<ISchedulesManager> schedulesManager, IClock clock, string databasePath = null)
        {
            // Every dependency except databasePath is required, and the checks run before any
            // field is set. appInfo and customerInfo are used only while constructing, to locate
            // and open the file, and are not kept in fields.
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }

            if (customerInfo == null)
            {
                throw new ArgumentNullException(nameof(customerInfo));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (transferEventService == null)
            {
                throw new ArgumentNullException(nameof(transferEventService));
            }

            if (backupEventService == null)
            {
                throw new ArgumentNullException(nameof(backupEventService));
            }

            if (nodeService == null)
            {
                throw new ArgumentNullException(nameof(nodeService));
            }

            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager));
            }

            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            _appSettings = appSettings;
            _eventService = eventService;
            _transferEventService = transferEventService;
            _backupEventService = backupEventService;
            _nodeService = nodeService;
            _schedulesManager = schedulesManager;
            _clock = clock;
            
            // Both strategies take four settings through lambdas: the number of retries before
            // backing off starts, the growth factor, and the minimum and maximum waits, given in
            // seconds and converted to TimeSpan.
            _waitForResumeCompletionBackoffStrategy = new ExponentialBackoffStrategy(
                () => _appSettings.ResumableCompletionMinRetriesBeforeBackOff,
                () => _appSettings.ResumableCompletionBackOffFactor,
                () => TimeSpan.FromSeconds(_appSettings.ResumableCompletionManualUploadMinBackOffInSeconds),
                () => TimeSpan.FromSeconds(_appSettings.ResumableCompletionManualUploadMaxBackOffInSeconds));

            _pendingNodeNeedsCompletionBackoffStrategy = new ExponentialBackoffStrategy(
                () => _appSettings.PendingNodeNeedsCompletionMinRetriesBeforeBackoff,
                () => _appSettings.PendingNodeNeedsCompletionBackoffFactor,
                () => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMinBackoffInSeconds),
                () => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMaxBackoffInSeconds));

            // A null, empty or whitespace path falls back to the customer-specific file inside
            // appInfo.DatabaseStoragePath.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customerInfo.GetCustomerDatabaseFileName(DatabaseName));
            }

            // The in-memory marker is not a file path, so no folder is made for it; for a real
            // file the parent folder is created first, since SQLite can create a missing file but
            // not missing folders above it.
            if (databasePath != BaseDatabase.InMemoryDatabase)
            {
                Directory.GetParent(databasePath).Create();
            }

            // ReadWrite with Create opens an existing store or makes a new empty one at the given
            // path.
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        /// <summary>
        /// Gets the latest database version.
        /// </summary>
        /// <value>
        /// The latest database version.
        /// </value>
        protected override int LatestDatabaseVersion => 18;

        /// <summary>
        /// Migrates <see cref="ManualUploadDatabase" /> from a previous version.
        /// </summary>
        /// <param name="fromVersion">From version.</param>
        /// <param name="migrate">The migrate function.</param>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            // Each case handles one stored version and hands migrate a step that changes the
            // schema and returns the version the store reaches. Case 0 builds all four tables
            // straight from the mapped record types, so it returns LatestDatabaseVersion and skips
            // every later step; every other case moves exactly one version ahead. A version with
            // no case does nothing here.
            switch (fromVersion)
            {
                case 0:

                    migrate(conn =>
                    {
                        conn.CreateTable<UploadRecord>();
                        conn.CreateTable<SettingRecord>();
                        conn.CreateTable<AutoSaveRecord>();
                        conn.CreateTable<MultipartUploadRecord>();
                        return LatestDatabaseVersion;
                    });

                    break;

                case 1:
                    // Add a column to store destination node ID.
                    migrate(conn =>
                    {
                        // Adding a column leaves existing rows with null in it.
                        var sql = $"alter table {conn.GetMapping<UploadRecord>().TableName} add column destination_node_id varchar";
                        conn.Execute(sql);
                        return 2;
                    });
                    break;

                case 2:
                    // Add columns to store the local id, upload type and photo library path
                    migrate(conn =>
                    {
                        var tableName = conn.GetMapping<UploadRecord>().TableName;
                        // Besides adding three columns, this step remaps one stored error_code
                        // value to another in the rows that already exist.
                        var sqlCommands = new[]
                        {
                            $"alter table {tableName} add column local_id varchar", 
                            $"alter table {tableName} add column upload_type integer",
                            $"alter table {tableName} add column photo_library_path varchar",
                            $"update {tableName} set error_code = 1 where error_code = 240"                            
                        };

                        foreach (var sql in sqlCommands)
                        {
                            conn.Execute(sql);
                        }

                        return 3;
                    });
                    break;
                    
                case 3:
                    // Add retry column
                    migrate(conn =>
                    {
                        var tableName = conn.GetMapping<UploadRecord>().TableName;
                        conn.Execute($"alter table {tableName} add column next_retry bigint");
                        conn.Execute($"alter table {tableName} add column retry_reason integer");
                        return 4;
                    });
                    break;
                // Version 5 adds local_id_created and stamps every row that already has a local id
                // with the migration time; rows without a local id keep null.
                case 4:
                    migrate(conn =>
                    {
                        conn.Execute("alter table uploads add column local_id_created bigint");
                        conn.Execute("update uploads set local_id_created = ? where local_id is not null", DateTimeOffset.Now);
                        return 5;
                    });
                    break;
                // Adds retry_timer_start; existing rows keep null, which UpdateStatus reads as no
                // timer started.
                case 5:
                    migrate(conn =>
                    {
                        conn.Execute("alter table uploads add column retry_timer_start bigint");
                        return 6;
                    });
                    break;
                case 6:
                    // version 7 introduced AutoSave and devices
                    migrate(conn =>
                    {
                        var tableName = conn.GetMapping<UploadRecord>().TableName;
                        // The explicit column lists fix this step's table layout apart from the
                        // mapped types, whose later shapes are reached through the steps that
                        // follow.
                        conn.Execute(@"
CREATE TABLE schedules (
    schedule_id          varchar PRIMARY KEY NOT NULL,
    local_path           varchar,
    destination_node_id  varchar,
    interval             varchar,
    last_scan_time       bigint,
    content_filter       integer,
    error_code           integer,
    is_paused            integer,
    dedupe_photos_videos integer,
    drive_identifier     varchar
);");
                        conn.Execute(@"
CREATE TABLE backup (
    id                   integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    schedule_path        varchar,
    relative_path        varchar,
    node_id              varchar,
    local_name           varchar,
    cloud_name           varchar,
    relative_parent_path varchar,
    file_id              varchar,
    modified_date        bigint,
    size                 integer,
    status               integer,
    status_changed       bigint,
    error_code           integer,
    target_type          integer,
    version              integer,
    node_parents         varchar,
    content_version      integer,
    schedule_id          varchar,
    last_scan_time       bigint
);");
                        // Existing upload rows get the schedule_id default and is_suspended 0.
                        conn.Execute($"alter table {tableName} add column schedule_id varchar default ManualUpload");
                        conn.Execute($"alter table {tableName} add column is_suspended integer default 0");
                        // Shifts every stored type value up by one in the rows that already exist.
                        conn.Execute($"update {tableName} set type = type + 1");
                        // data migration steps.
                        // resolve any existing status, status_changed conflicts in uploads.
                        conn.Execute($"delete from {tableName} where id not in (select id from {tableName} group by path, destination_node_id having max(status_changed))");
                        // The old path index is replaced by table-prefixed names; IF NOT EXISTS
                        // lets the index statements run against a store that already has them.
                        conn.Execute("drop index if exists IX_path");
                        conn.Execute("create index IF NOT EXISTS IX_uploads_path on uploads(path)");
                        conn.Execute("create index IF NOT EXISTS IX_uploads_schedule_id on uploads(schedule_id)");
                        conn.Execute("create index IF NOT EXISTS IX_uploads_status on uploads(status)");
                        // These unique indexes cover the same column sets that
                        // InternalSaveUploadRecord and InternalSaveAutoSaveRecord use to find an
                        // existing row, so at most one row can match those lookups.
                        conn.Execute("create unique index IF NOT EXISTS UIX_upload_record on uploads(path, destination_node_id, schedule_id)");
                        conn.Execute("create unique index IF NOT EXISTS UIX_schedule_record on schedules(local_path,drive_identifier)");
                        conn.Execute("create unique index IF NOT EXISTS UIX_autosave_record on backup(schedule_path,relative_path,schedule_id)");
                        conn.Execute("create index IF NOT EXISTS IX_relative_parent_path on backup(relative_parent_path)");
                        return 7;
                    });
                    break;
                case 7:
                    // version 8 implements a version of table uploads with schedule_id as a composite primary key
                    // instead of unique.
                    migrate(conn =>
                    {
                        // SQLite cannot change a column's constraints in place, so uploads is
                        // rebuilt: create new_uploads, copy the rows across, drop the old table
                        // and rename the new one.
                        conn.Execute(@"
CREATE TABLE new_uploads (
    id                  integer PRIMARY KEY AUTOINCREMENT NOT NULL,
    type                integer,
    path                varchar,
    upload_root         varchar,
    photo_library_path  varchar,
    created_date        bigint,
    modified_date       bigint,
    added               bigint,
    size                integer,
    status              integer,
    status_changed      bigint,
    retries             integer,
    next_retry          bigint,
    retry_reason        integer,
    error_code          integer,
    destination_node_id varchar,
    local_id            varchar,
    local_id_created    bigint,
    upload_type         integer,
    retry_timer_start   bigint,
    schedule_id         varchar DEFAULT ManualUpload,
    suspended_reason    integer DEFAULT 0
);");
                        // oldColumns and newColumns pair up by position: is_suspended is copied
                        // into suspended_reason and every other column keeps its name, so the two
                        // arrays must keep the same length and order.
                        var oldColumns = new[]
                        {
                            "id", "type", "path", "upload_root", "photo_library_path", "created_date", "modified_date",
                            "added", "size", "status", "status_changed", "retries", "next_retry", "retry_reason", "error_code",
                            "destination_node_id", "local_id", "local_id_created", "upload_type", "retry_timer_start", "schedule_id", "is_suspended"
                        };
                        var newColumns = new[]
                        {
                            "id", "type", "path", "upload_root", "photo_library_path", "created_date", "modified_date",
                            "added", "size", "status", "status_changed", "retries", "next_retry", "retry_reason", "error_code",
                            "destination_node_id", "local_id", "local_id_created", "upload_type", "retry_timer_start", "schedule_id", "suspended_reason"
                        };
                        var sql = $"insert into new_uploads({string.Join(",", newColumns)}) select {string.Join(",", oldColumns)} from uploads";
                        conn.Execute(sql);
                        // Dropping uploads also drops its indexes, which is why they are created
                        // again on the renamed table right after.
                        conn.Execute("drop table if exists uploads");
                        conn.Execute("alter table new_uploads rename to uploads");
                        var ut = conn.GetMapping<UploadRecord>();
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_path on {ut.TableName}(path)");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_schedule_id on {ut.TableName}(schedule_id)");
                        conn.Execute($"create index IF NOT EXISTS IX_uploads_status on {ut.TableName}(status) ");
                        conn.Execute($"create unique index IF NOT EXISTS UIX_upload_record on {ut.TableName}(path, destination_node_id, schedule_id)");
                        // recreate schedules table so the unique index gets applied.
                        conn.Execute(@"
CREATE TABLE new_schedules (
    id                   varchar PRIMARY KEY NOT NULL,
    local_path           varchar,
    destination_node_id  varchar,
    interval             varchar,
    last_scan_time       bigint,
    content_filter       integer,
    error_code           integer,
    paused               integer,
    dedupe_photos_videos integer,
    drive_identifier     varchar
);");
                        // The same positional pairing applies to schedules: schedule_id is copied
                        // into id and is_paused into paused.
                        var oldScheduleColumns = new[]
                        {
                            "schedule_id",
                            "local_path",
                            "destination_node_id",
                            "interval",
                            "last_scan_time",
                            "content_filter",
                            "error_code",
                            "is_paused",
                            "dedupe_photos_videos",
                            "drive_identifier"
                        };
                        var newScheduleColumns = new[]
                        {
                            "id",
                            "local_path",
                            "destination_node_id",
                            "interval",
                            "last_scan_time",
                            "content_filter",
                            "error_code",
                            "paused",
                            "dedupe_photos_videos",
                            "drive_identifier"
                        };
                        // Copying into new_schedules before the drop keeps the rows;
                        // UIX_schedule_record is rebuilt on the renamed table because the drop
                        // removed it.
                        conn.Execute("insert into new_schedules(" + string.Join(",", newScheduleColumns) + ") select " + string.Join(",", oldScheduleColumns) + " from schedules");
                        conn.Execute("drop table if exists schedules");
                        conn.Execute("alter table new_schedules rename to schedules");
                        var st = conn.GetMapping<ScheduleRecord>();
                        conn.Execute($"create unique index IF NOT EXISTS UIX_schedule_record on {st.TableName}(local_path, drive_identifier)");
                        return 8;
                    });
                    break;
                case 8:
                    // version 9 ensures the integrity of the upload_type, destination_node_id composite.
                    // if invalid records remain, the migration flow completes by clearing out the upload record data. The subsequent autosave service tick
                    // will rebuild the upload records for autosave.
                    migrate(conn =>
                    {
                        // For each row whose upload_type fails the numeric check, shifts values
                        // along by one column (destination_node_id into upload_type, retry_reason
                        // into destination_node_id) and clears retry and local id state.
                        // deletedCount holds the number of rows this update changed; no row is
                        // deleted by it.
                        var deletedCount = conn.Execute(@"
update uploads set 
    upload_type = destination_node_id,
    destination_node_id = retry_reason,
    retries = 0,
    next_retry = null,
    retry_reason = 0,
    error_code = 0,
    local_id = null,
    local_id_created = null,
    retry_timer_start = null
where id not in (select id from uploads where CAST(upload_type as decimal) < 99)");
                        // Shifted rows are reported as one business metric per migration run, not
                        // one per row.
                        if(deletedCount > 0)
                        {
                            App.AddBusinessMetric(BusinessMetrics.UploadMigrationFailedRenames, 1);
                        }

                        var forceRecreate = false;
                        try
                        {
                            // This reads up to 100 rows through the UploadRecord mapping only to
                            // see whether reading works; an ArgumentException from the read sends
                            // the step to the clear-out branch.
                            conn.Query<UploadRecord>("select * from uploads order by status_changed desc limit 100");
                            // Rows that still fail the numeric check after the shift also force
                            // the clear-out.
                            var invalidRecords = conn.ExecuteScalar<int>("select count(*) from uploads where id not in (select id from uploads where CAST(upload_type as decimal) < 99)");
                            if(invalidRecords > 0)
                            {
                                forceRecreate = true;
                            }
                        }
                        catch (ArgumentException)
                        {
                            // recover managed type error in database and clear table.
                            forceRecreate = true;
                        }

                        // Clearing uploads and backup and setting every schedule's last_scan_time
                        // to DateTimeOffset.MinValue leaves the rows to be built again by a later
                        // scan. The step returns 9 whether or not the clear-out ran.
                        if (forceRecreate)
                        {
                            conn.Execute("delete from uploads");
                            conn.Execute("delete from backup");
                            conn.Execute("update schedules set last_scan_time = ?", DateTimeOffset.MinValue);
                            App.AddBusinessMetric(BusinessMetrics.UploadMigrationFailedForceRecreate, 1);
                        }
                        return 9;
                    });
                    break;
                case 9:
                    // revert errored uploads without resume state back to waiting.
                    migrate(conn =>
                    {
                        // Only rows that are Errored with NoResumeState change; local_id is set to
                        // null along with the status and error code.
                        conn.Execute("update uploads set local_id = null, status = ?, error_code = ? where status = ? and error_code = ?", TransferStatus.Waiting, TransferError.None, TransferStatus.Errored, TransferError.NoResumeState);
                        return 10;
                    });
                    break;

                case 10:
                    migrate(conn =>
                    {
                        // GetTableInfo is read once and both checks use it; adding a column that
                        // already exists would throw, so the checks let this step run on a store
                        // that already has node_id or parent_id.
                        var uploadTableInfo = conn.GetTableInfo("uploads");
                        // only add the columns if they don't exist yet.
                        if(!uploadTableInfo.Any(x =>
                        {
                            return x.Name == "node_id";
                        }))
                        {
                            conn.Execute("alter table uploads add column node_id varchar");
                        }

                        if(!uploadTableInfo.Any(x =>
                        {
                            return x.Name == "parent_id";
                        }))
                        {
                            conn.Execute("alter table uploads add column parent_id varchar");
                        }

                        return 11;
                    });
                    break;

                case 11:
                    migrate(conn =>
                    {
                        // Adds indexes on suspended_reason and type, columns that the suspend
                        // updates and the GetAll filters query.
                        conn.Execute("create index if not exists IX_upload_suspended on uploads(suspended_reason)");
                        conn.Execute("create index if not exists IX_upload_type on uploads(type)");
                        return 12;
                    });
                    break;
                case 12:
                    migrate(conn =>
                    {
                        // Null intervals are set to the literal string
                        // ImmediateIntervalExpression.
                        conn.Execute("update schedules set interval = ? where interval is null", "ImmediateIntervalExpression");
                        // The default is the integer value of RetryReason.None written into the
                        // column definition, so existing backup rows get it.
                        conn.Execute($"alter table backup add column retry_reason integer default {(int) RetryReason.None}");
                        // The created_date default is the migration moment's UTC ticks, fixed into
                        // the table definition, so every existing schedule gets that one value.
                        conn.Execute($"alter table schedules add column created_date bigint default {DateTimeOffset.Now.UtcTicks}");
                        conn.Execute("create index IF NOT EXISTS IX_backup_schedule_id on backup(schedule_id)");
                        return 13;
                    });
                    break;
                case 13:
                    migrate(conn =>
                    {
                        // As in version 10, the column is added only when GetTableInfo does not
                        // already list it.
                        var uploadTableInfo = conn.GetTableInfo("uploads");
                        // only add the column if it doesn't exist yet.
                        if(!uploadTableInfo.Any(x =>
                        {
                            return x.Name == "edited_path";
                        }))
                        {
                            conn.Execute("alter table uploads add column edited_path varchar");
                        }

                        return 14;
                    });
                    break;
                // Moves schedule rows out of this store into the separate schedules database, then
                // drops the local table.
                case 14:
                    migrate(conn =>
                    {
                        // The schedules database comes from the Splat service locator, not from
                        // the constructor, and is cast to BaseDatabase for Attach.
                        var schedulesDb = Locator.Current.GetService<ISchedulesDatabase>();
                        var schedulesDbAlias = "schedulesDb";
                        // LegacyScheduleRecord maps the local schedules table as rebuilt in
                        // version 8 plus created_date from version 13. The Select is lazy, so the
                        // rows are read when InsertAll enumerates them inside the attach callback.
                        var scheduleRecordsToMigrate = conn.Table<LegacyScheduleRecord>().Select(legacyRecord => new ScheduleRecord
                        {
                            ScheduleId = legacyRecord.ScheduleId,
                            LocalPath = legacyRecord.LocalPath,
                            DestinationNodeId = legacyRecord.DestinationNodeId,
                            Interval = legacyRecord.Interval,
                            LastScanTime = legacyRecord.LastScanTime,
                            ContentFilter = legacyRecord.ContentFilter,
                            ErrorCode = legacyRecord.ErrorCode,
                            IsPaused = legacyRecord.IsPaused,
                            DeduplicateOptions = legacyRecord.DeduplicateOptions,
                            DriveIdentifier = legacyRecord.DriveIdentifier,
                            CreatedDate = legacyRecord.CreatedDate
                        });

                        // Inside the callback the schedules database is reachable under the alias;
                        // its schedules table is emptied before the insert, so running this step
                        // again does not duplicate rows.
                        BaseDatabase.Attach((BaseDatabase)schedulesDb, schedulesDbAlias, dbconn =>
                        {
                            // Avoid dupicate entries as a precaution in case we need to revert for some reason
                            dbconn.Query<int>($"delete from {schedulesDbAlias}.schedules");
                            // The second argument asks sqlite-net to run all the inserts in one
                            // transaction.
                            dbconn.InsertAll(scheduleRecordsToMigrate, true);
                            return true;
                        }, 5);

                        // The local table is dropped only after the callback returns, so the rows
                        // are copied before they are lost here.
                        conn.Execute("drop table if exists schedules");

                        return 15;
                    });
                    break;
                case 15:
                    migrate(conn =>
                    {
                        // Adds precomputed_md5, null for existing rows.
                        conn.Execute("alter table uploads add column precomputed_md5 varchar default NULL");

                        return 16;
                    });
                    break;
                case 16:
                    migrate(conn =>
                    {
                        // Adds content_type, then classifies in two passes: folder rows get
                        // ContentType.None, and file rows still null are sorted by extension by
                        // the statement below.
                        conn.Execute("alter table uploads add column content_type integer default NULL");
                        conn.Execute("update uploads set content_type = ? where type = ?", ContentType.None, TargetType.Folder);

                        // Reclassify all other option to see if they are  image/video/sidecar
                        var assignContentTypeSql = @"update uploads
                                                        set content_type = 
                                                            (case 
                                                                when lower(replace(path, rtrim(path, replace(path, '.', '')), '.')) in ({0}) then ?
                                                                when lower(replace(path, rtrim(path, replace(path, '.', '')), '.')) in ({1}) then ?
                                                                when lower(replace(path, rtrim(path, replace(path, '.', '')), '.')) in ({2}) then ?
                                                                else ?
                                                            end)
                                                        where type = ? and content_type is null";


                        // The SQL takes the extension from path: replace(path,'.','') keeps every
                        // non-dot character, rtrim strips those characters from the right up to
                        // the last dot, and replacing that prefix with '.' leaves the extension.
                        // For 'a/b.JPG' this gives 'a/b.', then '.JPG', lowered to '.jpg'. A path
                        // with no dot trims to '', and replace with an empty pattern returns the
                        // path unchanged, so such rows end up as Other unless the whole lowercased
                        // path equals a list entry.
                        var contentTypesMap = MimeTypeMap.LazyContentMap.Value;
                        // Each extension list gets one parameter per item in its in (...) test, so
                        // every item is compared on its own.
                        var images = contentTypesMap[ContentType.Image].Cast<object>().ToList();
                        var videos = contentTypesMap[ContentType.Video].Cast<object>().ToList();
                        var sidecars = contentTypesMap[ContentType.Sidecar].Cast<object>().ToList();
                        // Parameters follow the placeholders in SQL order: the image extensions
                        // then ContentType.Image, the video extensions then Video, the sidecar
                        // extensions then Sidecar, then Other for the else branch and
                        // TargetType.File for the where clause. With 3 image, 2 video and 1
                        // sidecar entries that is 3+1+2+1+1+1+1+1 = 11 values.
                        conn.Execute(string.Format(assignContentTypeSql,
                                     string.Join(",", images.Select(_ => "?")),
                                     string.Join(",", videos.Select(_ => "?")),
                                     string.Join(",", sidecars.Select(_ => "?"))),
                                     images.Append(ContentType.Image)
                                           .Concat(videos).Append(ContentType.Video)
                                           .Concat(sidecars).Append(ContentType.Sidecar)
                                           .Append(ContentType.Other)
                                           .Append(TargetType.File)
                                           .ToArray());
                        return 17;
                    });
                    break;
                case 17:
                    migrate(conn =>
                    {
                        // Version 18 adds the upload_parts table read and written by the multipart
                        // methods at the top of the class, indexed on part_id, node_id and
                        // upload_id.
                        const string createSql = @"
                        CREATE TABLE upload_parts (
                            id              integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                            part_id         integer,
                            node_id         varchar,
                            upload_id       varchar,
                            size            integer,
                            offset          integer,
                            md5             varchar,
                            status          integer,
                            created_date    bigint,
                            modified_date   bigint
                        );";
                        conn.Execute(createSql);
                        conn.Execute("create index IF NOT EXISTS IX_multipart_part_id on upload_parts(part_id)");
                        conn.Execute("create index IF NOT EXISTS IX_multipart_node_id on upload_parts(node_id)");
                        conn.Execute("create index IF NOT EXISTS IX_multipart_upload_id on upload_parts(upload_id)");
                        var uploadTableInfo = conn.GetMapping<UploadRecord>();
                        // The new upload_id column ties an upload row to its parts;
                        // DeleteObsoleteParts relies on it to find parts that no upload still
                        // refers to.
                        conn.Execute($"alter table {uploadTableInfo.TableName} add column upload_id varchar");
                        return 18;
                    });
                    break;
            }
        }

        /// <summary>
        /// Ensures the schema matches after migration.
        /// </summary>
        /// <param name="conn">The connection.</param>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            // Checks the four mapped record types against the migrated tables; ScheduleRecord is
            // not among them because version 15 leaves no schedules table in this store.
            EnsureColumnsMatch<UploadRecord>(conn);
            EnsureColumnsMatch<AutoSaveRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
            EnsureColumnsMatch<MultipartUploadRecord>(conn);
        }

        /// <summary>
        /// Saves the upload <see cref="record" /> if record is newer.
        /// </summary>
        /// <param name="records">The records.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">records</exception>
        public int SaveUploadRecord(IList<UploadRecord> records)
        {
            // Saves the whole batch in one transaction and returns the sum of rows written; a
            // status event is published from inside the transaction for each record that wrote
            // exactly one row.
            if (records == null)
            {
                throw new ArgumentNullException(nameof(records));
            }

            return TransactionWrite(conn => records.Sum(record => InternalSaveUploadRecord(record, conn)));
        }

        /// <summary>
        /// Saves the upload <see cref="record" /> if record is newer.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public int SaveUploadRecord(UploadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Single-record form of the batch save; returns 1 when the row was written and 0
            // otherwise.
            return TransactionWrite(conn => InternalSaveUploadRecord(record, conn));
        }

        /// <summary>
        /// Internal upload record save logic.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="conn">The database connection.</param>
        /// <returns></returns>
        private int InternalSaveUploadRecord(UploadRecord record, SQLiteConnection conn)
        {
            int result = 0;
            // Rows are matched on path, destination node and schedule, the same columns as
            // UIX_upload_record, so at most one row can match.
            var existingRecord = conn.Table<UploadRecord>()
                .Where(x => x.Path == record.Path && x.DestinationNodeId == record.DestinationNodeId && x.ScheduleId == record.ScheduleId)
                .FirstOrDefault();

            // An existing row that is not yet finalized keeps its stored status, overriding the
            // caller's value, so saving again does not move an upload that is already under way. A
            // finalized row takes the caller's status instead.
            if (existingRecord != null && existingRecord.Status < FinalizedTransferStatusStartValue)
            {
                record.Status = existingRecord.Status;
            }

            // Taking the existing id makes the Update below hit the stored row; for a new row the
            // record keeps its own id.
            record.Id = existingRecord?.Id ?? record.Id;

            //Insert, fall back to Update, fall back to Insert...
            if (existingRecord == null)
            {
                // Insert when no row exists, then Update when result is still 0 (because a row
                // existed or the insert wrote nothing), then Insert again when the update found no
                // row; each later step runs only while result is 0.
                result = conn.Insert(record);
            }

            if (result == 0)
            {
                result = conn.Update(record);
            }
            if (result == 0)
            {
                result = conn.Insert(record);
            }

            // An event goes out only when exactly one row was written.
            if (result == 1)
            {
                //Fire event
                _transferEventService.Publish(record.ToEvent<UploadStatusEvent>());
            }

            return result;
        }

        /// <summary>
        /// Deletes the upload record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">record</exception>
        public int DeleteUploadRecord(UploadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Deletes by primary key; when a row went, two events follow: one naming the deleted
            // id under its schedule and a general requery hint.
            int result = Write(conn => conn.Delete(record));

            if (result > 0)
            {
                _eventService.Publish(new DeletedUploadRecordsEvent(record.ScheduleId, record.Id.FromSingle()));
                _eventService.Publish(new TransferDatabaseRequerySuggestedEvent(this));
            }
            return result;
        }

        /// <summary>
        /// Deletes the specified upload records by path.
        /// </summary>
        /// <param name="paths">The paths.</param>
        /// <exception cref="System.ArgumentNullException">
        /// paths
        /// or
        /// scheduleId
        /// </exception>
        public void DeleteUploadRecordsForPaths(IEnumerable<string> paths, string scheduleId)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // An empty path list returns before opening a transaction.
            if (!paths.Any())
            {
                return;
            }

            var removedEventIdSets = TransactionWrite(conn =>
            {
                var removedIds = new List<IEnumerable<long>>();
                // Paths are handled 100 at a time; each is normalized without a trailing slash,
                // escaped and written into the IN list as a quoted literal, while the schedule id
                // stays a bound parameter.
                foreach (var escapedPathBatch in paths.Batch(100))
                {
                    var selectRecordsToRemoveQuery =
                        "select * from uploads where path in (" + 
                            string.Join(",", escapedPathBatch.Select(p => "'" + BaseDatabase.EscapeString(PathEx.NormalizePathWithoutTrailingSlash(p)) + "'")) +
                            ") and schedule_id = ?";
                    // Rows are selected before deleting so their ids can be reported in the event.
                    var recordsToRemove = (conn.Query<UploadRecord>(selectRecordsToRemoveQuery, scheduleId)); 
                    var idsToRemove = recordsToRemove.Select(x => x.Id);
                    if (idsToRemove.Any())
                    {
                        // Deleting by id removes exactly the rows just selected.
                        var deleteQuery = "delete from uploads where id in (" + string.Join(",", idsToRemove) + ")";
                        var deleteReturnCode = conn.ExecuteScalar<int>(deleteQuery);
                        removedIds.Add(idsToRemove);
                    }
                }

                // Each entry in the returned list stands for one batch that removed something.
                return removedIds;

            });

            // One batch with deletions gives a precise event naming the ids; deletions spread over
            // several batches give only a requery hint, and no deletions send nothing. With 250
            // paths there are three batches, and if two of them removed rows, listeners get the
            // requery hint.
            if (removedEventIdSets.Count == 1)
            {
                _eventService.Publish(new DeletedUploadRecordsEvent(scheduleId, removedEventIdSets[0]));
            }
            else if (removedEventIdSets.Count > 1)
            {
                _eventService.Publish(new TransferDatabaseRequerySuggestedEvent(this));
            }
        }

        /// <summary>
        /// Sets the upload record to processing.
        /// </summary>
        /// <param name="record">The upload record.</param>
        /// <param name="statusChanged">The status changed DateTime.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">record</exception>
        public bool SetProcessing([NotNull]UploadRecord record, DateTimeOffset statusChanged)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            //HEALTH METRIC -- time until processing
            var elapsedMilliseconds = Convert.ToInt64((DateTimeOffset.UtcNow - record.Added).TotalMilliseconds);
            // Records, in milliseconds, how long after being added the record reached Processing,
            // under the record's status metric name.
            App.AddHealthMetric(record.GetTransferStatusHealthMetricName(), new Dictionary<string, long> { { "Processing", elapsedMilliseconds } });

            // Rows are found by path and destination node, not by schedule or id, so every
            // unfinished row for that path and destination is updated together.
            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            // Besides setting Processing, a row waiting on a deferred-upload retry gets next_retry
            // cleared and retry_reason set to None in the same statement; other retry reasons are
            // left alone. The status test stops a finalized row from being restarted.
            var query = $@"update uploads set status = ?, status_changed = ?, 
                           next_retry = (case when retry_reason = ? then null else next_retry end), retry_reason = (case when retry_reason = ? then ? else retry_reason end) 
                           where path = ? and {destinationPredicate} and status < ?";

            var results = TransactionWrite(conn =>
            {
                // Arguments follow the placeholders: new status, time, the reason tested for
                // next_retry, the reason tested again and its replacement, path, and the finalized
                // threshold.
                var success = conn.Execute(query, TransferStatus.Processing, statusChanged, RetryReason.DeferredUploads, RetryReason.DeferredUploads, RetryReason.None, record.Path, FinalizedTransferStatusStartValue) >= 1;
                if (success)
                {
                    // The in-memory record is brought in line with what the SQL did, including the
                    // deferred-retry reset.
                    if (record.RetryReason == RetryReason.DeferredUploads)
                    {
                        record.RetryReason = RetryReason.None;
                        record.NextRetry = null;
                    }
                    
                    record.Status = TransferStatus.Processing;
                    record.StatusChanged = statusChanged;

                    // For backup-schedule records, the backup row with the same full path gets the
                    // new status inside the same transaction.
                    if (record.IsAutoSave())
                    {
                        UpdateAutoSaveRecord(conn, record);
                    }
                }
                // The changed rows are read back so the events carry stored values; the empty list
                // on failure makes the method return false.
                return success ? conn.Query<UploadRecord>($@"select * from uploads where path = ? and {destinationPredicate} and status < ?", record.Path, FinalizedTransferStatusStartValue) : new List<UploadRecord>(0);
            });

            foreach (var result in results)
            {
                _transferEventService.Publish(result.ToEvent<UploadStatusEvent>());
            }

            return results.Count > 0;
        }
        
        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="status">The status.</param>
        /// <param name="statusChanged">The status changed.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="retryReason">The retryReason code.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">record</exception>
        public bool UpdateStatus([NotNull]UploadRecord record, TransferStatus status, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason, Node node = null)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Processing must go through SetProcessing, which also clears deferred retries, and
            // Waiting is refused too; both raise through Require.
            Require.AreNotEqual(status, TransferStatus.Processing, nameof(status), $"Cannot update status to {TransferStatus.Processing} in {nameof(UpdateStatus)}() method, use {nameof(SetProcessing)}() method.");
            Require.AreNotEqual(status, TransferStatus.Waiting, nameof(status), $"Cannot update status to {TransferStatus.Waiting}.");

            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            // Elapsed time since the record was added feeds the metrics below.
            var elapsedTime = DateTimeOffset.UtcNow - record.Added;
            var elapsedMilliseconds = Convert.ToInt64(elapsedTime.TotalMilliseconds);
            var metricName = record.GetTransferHealthMetricName();

            //HEALTH METRIC -- upload Failed status
            if (status != TransferStatus.Completed &&
                status != TransferStatus.Ignored &&
                status != TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads &&
                errorCode != TransferError.NetworkError &&
                retryReason != RetryReason.PendingNodeCompleting &&
                record.Retries >= _appSettings.ManualUploadMaxRetries)
            {
                // A non-success status becomes Errored once the record's retries reach
                // ManualUploadMaxRetries, except for network errors and pending-node completion.
                // Example: with a maximum of 3 and record.Retries at 3, a Retrying call for a
                // server error is stored as Errored.
                status = TransferStatus.Errored;
                App.AddHealthMetric(record.GetTransferFatalHealthMetricName(), 1);
            }

            //HEALTH METRIC -- errors for all statuses
            if (errorCode != TransferError.None)
            {
                // Any error code is logged with the elapsed time under that code's name, whatever
                // the status.
                App.AddHealthMetric(record.GetTransferErrorHealthMetricName(), new Dictionary<string, long>() { { errorCode.ToString(), elapsedMilliseconds } });
            }

            //HEALTH METRIC -- Time in each upload status
            if (status != TransferStatus.None)
            {
                App.AddHealthMetric(record.GetTransferStatusHealthMetricName(), new Dictionary<string, long>() { { status.ToString(), elapsedMilliseconds } });
            }

            //HEALTH METRIC -- Total number of uploads
            if (status == TransferStatus.Errored)
            {
                // Errored counts as one failure together with the retries used so far.
                App.AddHealthMetric(metricName, new Dictionary<string, long> { { "Failure", 1 }, { "Retries", record.Retries } });
            }

            if (status == TransferStatus.Completed || status == TransferStatus.Ignored || status == TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads)
            {
                //HEALTH METRIC -- Time from discovered to uploaded
                var elapsedSeconds = Convert.ToInt64(elapsedTime.TotalSeconds);
                // Completed and both ignored statuses count as done: the metric gives seconds from
                // discovery to this call and the retry count.
                App.AddHealthMetric(metricName, new Dictionary<string, long> { { "TimeSinceDiscoveredToUpload", elapsedSeconds }, { "Retries", record.Retries } });
            }

            // The retry count, timer, next retry and optional node columns are worked out inside
            // the transaction, so the read of the current count and the update see the same rows.
            var results = TransactionWrite(conn =>
            {
                var updateQuery = new StringBuilder("update uploads set status = ?, status_changed = ?, error_code = ?, retry_reason = ?");
                // The filter matches unfinished rows by path and destination; it is used for the
                // count read and for the update.
                var queryFilter = " where path = ? and " + destinationPredicate + " and status < ?";
                var updateParams = new List<object> { status, statusChanged, errorCode, retryReason };
                var filterParams = new List<object>() { record.Path, FinalizedTransferStatusStartValue };

                // The highest retries value among the matching rows is the base for the new count.
                var currentRetryCount = conn.ExecuteScalar<int>("select max(retries) from uploads" + queryFilter, filterParams.ToArray());

                // Three flags decide the retry columns: backoffRetryState adds one retry,
                // retryStartReset stamps retry_timer_start with now, and resetRetryCount zeroes
                // retries and clears the timer and next_retry. The strategy stays null unless the
                // new status is Completing.
                var backoffRetryState = false;
                var retryStartReset = false;
                var resetRetryCount = false;

                ExponentialBackoffStrategy strategy = null;
                DateTimeOffset? nextRetry;
                //HEALTH METRIC -- Retried operations
                switch (status)
                {
                    case TransferStatus.Retrying:
                        // throttling is its own cycle, hence not incrementing retries here
                        // while for 500 internal server errors, we want to retry twice and fail.
                        backoffRetryState = !retryReason.IsNetworkRelated();
                        // Leaving one of the resumable, no-resume or pending-node reasons for a
                        // different reason starts the count over from 0 before the possible
                        // increment.
                        resetRetryCount = (record.RetryReason == RetryReason.ResumableCompleting || record.RetryReason == RetryReason.NoResumeState || record.RetryReason == RetryReason.PendingNodeCompleting) && retryReason != record.RetryReason;
                        // The timer starts on the first NoResumeState retry and is kept on later
                        // ones.
                        retryStartReset = retryReason == RetryReason.NoResumeState && record.RetryTimerStart == null;
                        break;
                    case TransferStatus.Completing:
                        // While Completing, only PendingNodeCompleting counts as a retry; other
                        // completion waits use the resume backoff without raising the count.
                        backoffRetryState = retryReason == RetryReason.PendingNodeCompleting;
                        strategy = retryReason == RetryReason.PendingNodeCompleting ? _pendingNodeNeedsCompletionBackoffStrategy : _waitForResumeCompletionBackoffStrategy;
                        // The timer starts only when entering a resumable or pending-node
                        // completion wait from some other reason while no timer is running.
                        retryStartReset = record.RetryTimerStart == null && record.RetryReason != RetryReason.ResumableCompleting && record.RetryReason != RetryReason.PendingNodeCompleting && (retryReason == RetryReason.ResumableCompleting || retryReason == RetryReason.PendingNodeCompleting);
                        break;
                    case TransferStatus.Completed:
                    case TransferStatus.Canceled:
                    case TransferStatus.Errored:
                    case TransferStatus.Ignored:
                    case TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads:
                        // Every finished or stopped status clears the retry state, so a later
                        // requeue starts from zero.
                        resetRetryCount = true;
                        break;
                }

                currentRetryCount = resetRetryCount ? 0 : currentRetryCount;
                // Example: Retrying for a server error with 2 retries stored gives 3; the same
                // call with a network-related reason leaves it at 2.
                var newRetryCount = backoffRetryState ? currentRetryCount + 1 : currentRetryCount;

                //HEALTH METRIC -- amount of retries
                updateQuery.Append(", retries = ?");
                updateParams.Add(newRetryCount);

                updateQuery.Append($", retry_timer_start = ?");
                // Starting a new timer takes precedence; otherwise a reset writes null, and in
                // every other case the record's own value is written.
                updateParams.Add(retryStartReset ? DateTimeOffset.Now : resetRetryCount ? null : record.RetryTimerStart);

                updateQuery.Append($", next_retry = ?");
                // next_retry is set only while Completing, as now plus the chosen strategy's wait
                // for the new retry count; Retrying and every other status write null. Example:
                // PendingNodeCompleting with retries going from 1 to 2 gives now plus that
                // strategy's backoff for 2.
                nextRetry = resetRetryCount ? null : strategy == null ? (DateTimeOffset?)null : DateTimeOffset.Now + strategy.GetBackOff(newRetryCount);
                updateParams.Add(nextRetry);

                // node_id and parent_id are written only when a node is given, so a call without
                // one leaves the stored ids as they are.
                if (node != null)
                {
                    updateQuery.Append(", node_id = ?");
                    updateParams.Add(node.NodeId);
                    updateQuery.Append(", parent_id = ?");
                    // A node with null parents stores a null parent_id instead of calling
                    // GetFirstParent.
                    updateParams.Add(node.Parents == null ? null : node.GetFirstParent());
                }
                // upload_id is always written from the record, so a record without an upload id
                // clears the column.
                updateQuery.Append(", upload_id = ?");
                updateParams.Add(record.UploadId);

                updateQuery.Append(queryFilter);

                // The update parameters come first and the filter's path and threshold last, in
                // the order the SQL text was built.
                var success = conn.Execute(updateQuery.ToString(), updateParams.Concat(filterParams).ToArray()) >= 1;
                if (success)
                {
                    // The in-memory record changes only after a successful update. NodeId and
                    // ParentId are taken from node, so they become null when no node is passed,
                    // while the stored columns keep their values.
                    record.Status = status;
                    record.StatusChanged = statusChanged;
                    record.ErrorCode = errorCode;
                    record.Retries = newRetryCount;
                    record.RetryReason = retryReason;
                    record.NextRetry = nextRetry;
                    record.NodeId = node?.NodeId;
                    record.ParentId = node?.Parents?.FirstOrDefault();
                    
                    // Backup-schedule records also update their mirror row; with a node, the node
                    // id, version, parents, content version and name are copied onto it too.
                    if (record.IsAutoSave())
                    {
                        if (node != null)
                        {
                            UpdateAutoSaveRecordWithNode(conn, record, node);
                        }
                        else
                        {
                            UpdateAutoSaveRecord(conn, record);
                        }
                    }
                }
                
                // Rows are read back by the new status rather than by the finalized threshold,
                // because a finished status would fail that test.
                return success ? conn.Query<UploadRecord>("select * from  uploads where path = ? and " + destinationPredicate + " and status = ?", record.Path, status) : new List<UploadRecord>(0);
            });

            foreach (var result in results)
            {
                _transferEventService.Publish(result.ToEvent<UploadStatusEvent>());
            }

            return results.Count > 0;
        }

        /// <summary>
        /// Resets the upload back to waiting.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="statusChanged">The status changed.</param>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">record</exception>
        public bool ResetToWaiting([NotNull]UploadRecord record, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            //HEALTH METRIC -- ? -> waiting
            var elapsedMilliseconds = Convert.ToInt64((DateTimeOffset.UtcNow - record.Added).TotalMilliseconds);
            App.AddHealthMetric(record.GetTransferStatusHealthMetricName(), new Dictionary<string, long> { { "Waiting", elapsedMilliseconds } });

            // The status is captured before the record changes, so the restart metric below names
            // the state it came from.
            var previousStatus = record.Status;
            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            // Only unfinished rows for the path and destination go back to Waiting; only status,
            // time, error code and reason are written, and retries, next_retry and the timer stay
            // as stored.
            var query = $"update uploads set status = ?, status_changed = ?, error_code = ?, retry_reason = ? where path = ? and {destinationPredicate} and status < ?";
            var queryArgs = new object[] {TransferStatus.Waiting, statusChanged, errorCode, retryReason, record.Path, FinalizedTransferStatusStartValue};
            var results = TransactionWrite(conn =>
            {
                var success = conn.Execute(query, queryArgs.ToArray()) >= 1;
                if (success)
                {
                    record.Status = TransferStatus.Waiting;
                    record.StatusChanged = statusChanged;
                    if (record.IsAutoSave())
                    {
                        UpdateAutoSaveRecord(conn, record);
                    }
                }
                // As in SetProcessing, the changed rows are read back for the events and for the
                // reset count.
                return success ? conn.Query<UploadRecord>("select * from uploads where path = ? and " + destinationPredicate + " and status < ?", record.Path, FinalizedTransferStatusStartValue) : new List<UploadRecord>(0);
            });

            var numReset = results.Count;
            if (numReset > 0)
            {
                //HEALTH METRIC -- Retried uploads
                switch (previousStatus)
                {
                    // Each restart metric counts reset rows under the record's previous in-memory
                    // status; other previous statuses add no metric.
                    case TransferStatus.Processing:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, numReset);
                        break;
                    case TransferStatus.Completed:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Completed, numReset);
                        break;
                    case TransferStatus.Completing:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Completing, numReset);
                        break;
                    case TransferStatus.Retrying:
                        App.AddHealthMetric(HealthMetrics.UploadRestarted.Retrying, numReset);
                        break;
                }
            }

            foreach (var result in results)
            {
                _transferEventService.Publish(result.ToEvent<UploadStatusEvent>());
            }

            return numReset > 0;
        }

        /// <summary>
        /// Sends every upload and backup row whose node id is in the list back to Waiting with
        /// reason Reupdate, whatever its current status, and returns how many upload rows changed.
        /// </summary>
        public int SetReupdateNodesToWaiting([NotNull]List<string> reupdateNodeIds)
        {
            if(reupdateNodeIds == null)
            {
                throw new ArgumentNullException(nameof(reupdateNodeIds));
            }

            var numReset = TransactionWrite(conn =>
            {
                var retVal = 0;
                // Node ids are bound as parameters in batches of 200; with 450 ids there are three
                // batches of 200, 200 and 50.
                foreach (var nodeIds in reupdateNodeIds.Batch(200))
                {
                    var nodes = nodeIds.ToList();
                    var nodeList = string.Join(",", nodes.Select(_ => "?"));
                    var updateQuery = $"update uploads set status = ?, retry_reason = ?, next_retry = ? where node_id in ({nodeList})";
                    var historyUpdateQuery = $"update backup set status = ?, retry_reason = ? where node_id in ({nodeList})";
                    // next_retry is cleared on uploads only; the backup table has no such column,
                    // so its update sets just status and reason.
                    var updateParams = new List<object> { TransferStatus.Waiting, RetryReason.Reupdate, null };
                    updateParams.AddRange(nodes);
                    var historyUpdateParams = new List<object> { TransferStatus.Waiting, RetryReason.Reupdate };
                    historyUpdateParams.AddRange(nodes);
                    // Only upload rows add to the returned count and the metric; backup updates
                    // are not counted.
                    retVal += conn.Execute(updateQuery, updateParams.ToArray());
                    conn.Execute(historyUpdateQuery, historyUpdateParams.ToArray());
                }

                if(retVal > 0)
                {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Reupdate, retVal);
                }

                return retVal;
            });

            return numReset;
        }
    
        /// <summary>
        /// Counts unfinished upload rows still marked Reupdate; the number drops as those rows
        /// reach a finished status.
        /// </summary>
        public int GetReupdateNodesRemaining()
        {
            const string query = "select count (*) from uploads where retry_reason = ? and status < ?";
            return Read(conn => conn.ExecuteScalar<int>(query, RetryReason.Reupdate, FinalizedTransferStatusStartValue));
        }

        /// <summary>
        /// Returns a list of uploads by <see cref="partialPath" />.
        /// </summary>
        /// <param name="partialPath">The partial path.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public List<UploadRecord> GetUploadsByPartialPath([NotNull]string partialPath)
        {
            if (partialPath == null)
            {
                throw new ArgumentNullException(nameof(partialPath));
            }

            // partialPath is used as a LIKE pattern, so the caller supplies any % or _ wildcards;
            // without them the whole path must match, and SQLite's LIKE ignores ASCII case.
            return Read(conn => conn.Query<UploadRecord>("select * from " + conn.GetMapping<UploadRecord>().TableName + " where path like ?", partialPath)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Database.ManualUpload.UploadRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetUploadsByPartialPath(System.String)' is null.");
        }

        /// <summary>
        /// Gets the upload record by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        [CanBeNull]
        public UploadRecord GetUploadRecordById(long id) => Read(conn => conn.Query<UploadRecord>("select * from uploads where id = ?", id)).FirstOrDefault();
        
        /// <summary>
        /// Gets the upload record by backup id.
        /// </summary>
        /// <param name="id">The autosave record id</param>
        /// <returns></returns>
        [CanBeNull]
        public UploadRecord GetUploadRecordByBackupId(long id)
        {
            // Resolves the backup row first, then uses its Path as a LIKE pattern over uploads and
            // takes the first hit; null when the backup row is missing or no upload matches.
            var autoSaveRecord = GetBackupRecordById(id);
            if (autoSaveRecord == null)
            {
                return null;
            }

            return GetUploadsByPartialPath(autoSaveRecord.Path).FirstOrDefault();
        }

        /// <summary>
        /// Gets the upload record by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        [CanBeNull]
        public AutoSaveRecord GetBackupRecordById(long id) => Read(conn => conn.Query<AutoSaveRecord>("select * from backup where id = ?", id)).FirstOrDefault();
        
        /// <summary>
        /// Deletes all upload records with the same scheduleId.
        /// </summary>
        /// <param name="scheduleId">Schedule Id</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">scheduleId</exception>
        public int DeleteUploadRecordsForScheduleId(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Removes every upload row of the schedule, finished or not, and publishes no event.
            return Write(conn => conn.ExecuteScalar<int>("delete from uploads where schedule_id = ?", scheduleId));
        }

        /// <summary>
        /// Deletes all pending upload records for given schedule
        /// </summary>
        /// <param name="scheduleId">Schedule Id</param>
        /// <exception cref="System.ArgumentNullException">scheduleId</exception>
        public void DeletePendingUploadsForSchedule(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            var (numUploadsDeleted, numBackupsDeleted) = TransactionWrite(conn =>
            {
                // Only unfinished rows are deleted, from both tables in one transaction, so
                // finished rows stay.
                var nu = conn.Execute("delete from uploads where schedule_id = ? and status < ?", scheduleId, FinalizedTransferStatusStartValue);
                var nb = conn.Execute("delete from backup where schedule_id = ? and status < ?", scheduleId, FinalizedTransferStatusStartValue);
                return (nu, nb);
            });

            // Each table's event goes out only if rows were removed from that table.
            if (numUploadsDeleted > 0)
            {
                _eventService.Publish(new UploadDatabaseCancelPendingEvent(this));
            }

            if (numBackupsDeleted > 0)
            {
                _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
            }
        }

        /// <summary>
        /// Clears all completed uploads.
        /// </summary>
        /// <returns></returns>
        public int ClearCompleted(string scheduleId = Constants.ManualUploadDefaultScheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Deletes finished rows of one schedule; the clear event is published even when
            // nothing was deleted.
            var numDeleted = Write(conn => conn.ExecuteScalar<int>("delete from uploads where status >= ? and schedule_id = ?", FinalizedTransferStatusStartValue, scheduleId));
            _eventService.Publish(new UploadDatabaseClearCompletedEvent(this));
            return numDeleted;
        }

        /// <summary>
        /// Returns next_retry from a waiting, deferred row of the schedule; with limit 1 and no
        /// ordering, SQLite picks which matching row supplies it.
        /// </summary>
        public DateTimeOffset GetUploadTimeForDeferredUploads(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Read(conn => conn.ExecuteScalar<DateTimeOffset>("select next_retry from uploads where schedule_id = ? and retry_reason = ? and status = ? limit 1", scheduleId, RetryReason.DeferredUploads, TransferStatus.Waiting));
        }

        public int ResetDeferredUploadsForSchedule(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Write(conn =>
            {
                // Clears the deferral on waiting rows in both tables; backup has only retry_reason
                // to reset.
                var upploadsNumDeferredUploads = conn.Execute("update uploads set next_retry = null, retry_reason = ? where schedule_id = ? and retry_reason = ? and status = ?", RetryReason.None, scheduleId, RetryReason.DeferredUploads, TransferStatus.Waiting);
                var backupNumDeferredUploads = conn.Execute("update backup set retry_reason = ? where schedule_id = ? and retry_reason = ? and status = ?", RetryReason.None, scheduleId, RetryReason.DeferredUploads, TransferStatus.Waiting);
                // Returns the larger of the two counts, not their sum: 4 upload rows and 4 backup
                // rows give 4, and 4 upload rows with 0 backup rows also give 4.
                return Math.Max(upploadsNumDeferredUploads, backupNumDeferredUploads);
            });
        }

        /// <summary>
        /// Retries the errored records.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">scheduleId</exception>
        public int RetryErroredRecords(out DateTimeOffset? statusChangeDate, string scheduleId = Constants.ManualUploadDefaultScheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // statusChangeDate stays null unless some row was retried, so callers can tell when
            // nothing happened.
            statusChangeDate = null;
            // One timestamp is used for every changed row and handed back through the out
            // parameter.
            var changed = DateTimeOffset.Now;
            var numErrored = TransactionWrite(conn =>
            {
                // resetting retries back to 0, letting the library decide what to do with retries
                // some errors need more than 1 retry count and more fine tuning
                var numErrored = conn.Execute(@"update uploads
                    set status = ?, 
                        status_changed = ?, 
                        retries = 0, 
                        retry_reason = ?,
                        next_retry = null,
                        error_code = 0,
                        retry_timer_start = null
                    where status = ? and schedule_id = ?", TransferStatus.Waiting, changed, RetryReason.None, TransferStatus.Errored, scheduleId);

                // Backup rows are retried only for schedules other than the manual upload one, and
                // they are added into the same total.
                if (scheduleId != Constants.ManualUploadDefaultScheduleId)
                {
                    var numBackupRetried = conn.Execute(@"update backup set status = ?, status_changed = ?, error_code = 0 where status = ? and schedule_id = ?", TransferStatus.Waiting, changed, TransferStatus.Errored, scheduleId);
                    if (numBackupRetried > 0)
                    {
                        _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
                    }

                    numErrored += numBackupRetried;
                }

                if (numErrored > 0)
                {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Errored, numErrored);
                }
                return numErrored;
            });
            if (numErrored != 0)
            {
                statusChangeDate = changed;
            }
            // The retry event is published even when nothing changed.
            _eventService.Publish(new UploadDatabaseRetryErroredRecordsEvent(this, scheduleId));
            return numErrored;
        }

        /// <summary>
        /// Puts one errored row back to Waiting with its retry state cleared; the status values, id
        /// and ticks are written into the SQL as integers, and only the schedule id is bound.
        /// </summary>
        public int RetryErroredRecord(UploadRecord record, DateTimeOffset statusChangeDate)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            var numRetried = TransactionWrite(conn =>
            {
                var newStatus = TransferStatus.Waiting;
                // resetting retries back to 0, letting the library decide what to do with retries
                // some errors need more than 1 retry count and more fine tuning
                var retriedSql = $@"update uploads
                    set status = {(int) newStatus},
                        status_changed = {statusChangeDate.Ticks},
                        retries = {0},
                        retry_reason = {(int) RetryReason.None},
                        next_retry = null,
                        error_code = 0,
                        retry_timer_start = null
                    where status = {(int) TransferStatus.Errored}
                        and schedule_id = ?
                        and id = {record.Id}";

                // Matches only while the row is still Errored and belongs to the record's
                // schedule; otherwise 0 rows change and nothing else happens.
                var numRetried = conn.Execute(retriedSql, record.ScheduleId);

                // For backup-schedule records the in-memory record is updated to match, the backup
                // mirror row follows, and its changed rows are added to the result, so 2 can mean
                // one upload row plus one backup row.
                if(record.IsAutoSave() && numRetried > 0)
                {
                    record.Status = newStatus;
                    record.StatusChanged = statusChangeDate;
                    record.ErrorCode = TransferError.None;
                    record.NextRetry = null;
                    record.RetryReason = RetryReason.None;
                    record.RetryTimerStart = null;
                    numRetried += UpdateAutoSaveRecord(conn, record);
                    _backupEventService.Publish(new BackupRequerySuggested(record.ScheduleId));
                }

                if (numRetried > 0)
                {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Errored, numRetried);
                }

                return numRetried;
            });

            return numRetried;
        }

        /// <summary>
        /// Moves one errored row to Skipped and clears its retry state; a row in any other status
        /// is left alone and 0 is returned.
        /// </summary>
        public int SkipUploadRecord(UploadRecord record, DateTimeOffset statusChangeDate)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }
            var metricName = record.GetTransferHealthMetricName();

            var newStatus = TransferStatus.Skipped;

            var numSkipped = TransactionWrite(conn =>
            {
                // resetting retries back to 0, letting the library decide what to do with retries
                var skippedSql = $@"update uploads
                    set status = {(int) newStatus},
                        status_changed = {statusChangeDate.Ticks},
                        next_retry = null,
                        retries = {0},
                        retry_reason = {(int) RetryReason.None},
                        error_code = 0,
                        retry_timer_start = null
                    where status = {(int) TransferStatus.Errored}
                        and schedule_id = ?
                        and id = {record.Id}";
                var numSkipped = conn.Execute(skippedSql, record.ScheduleId);
                if (record.IsAutoSave() && numSkipped > 0)
                {
                    record.Status = newStatus;
                    record.StatusChanged = statusChangeDate;
                    record.ErrorCode = TransferError.None;
                    record.NextRetry = null;
                    record.RetryReason = RetryReason.None;
                    record.RetryTimerStart = null;
                    UpdateAutoSaveRecord(conn, record);
                }

                return numSkipped;
            });

            // The skipped metric and event are sent only when at least one row changed.
            if (numSkipped >= 1)
            {
                App.AddHealthMetric(
                    metricName,
                    new Dictionary<string, long> { { "Skipped", numSkipped } });

                _eventService.Publish(new UploadDatabaseSkippedRecordEvent(this));
            }

            return numSkipped;
        }

        /// <summary>
        /// The reverse of SkipUploadRecord: a Skipped row goes back to Waiting with its retry state
        /// cleared, and a row in any other status stays as it is.
        /// </summary>
        public int ResetSkippedUploadRecordToWaiting(UploadRecord record, DateTimeOffset statusChangeDate)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            var metricName = record.GetTransferHealthMetricName();

            var newStatus = TransferStatus.Waiting;

            var numSkipped = TransactionWrite(conn =>
            {
                var skippedSql = $@"update uploads
                    set status = {(int) newStatus},
                        status_changed = {statusChangeDate.Ticks},
                        next_retry = null,
                        retries = {0},
                        retry_reason = {(int) RetryReason.None},
                        error_code = 0,
                        retry_timer_start = null
                    where status = {(int) TransferStatus.Skipped}
                        and schedule_id = ?
                        and id = {record.Id}";

                var numSkipped = conn.Execute(skippedSql, record.ScheduleId);
                if (record.IsAutoSave() && numSkipped > 0)
                {
                    record.Status = newStatus;
                    record.StatusChanged = statusChangeDate;
                    record.ErrorCode = TransferError.None;
                    record.NextRetry = null;
                    record.RetryReason = RetryReason.None;
                    record.RetryTimerStart = null;
                    UpdateAutoSaveRecord(conn, record);
                }

                return numSkipped;
            });

            if (numSkipped >= 1)
            {
                // Requeue event and metric are sent only when at least one row changed.
                _eventService.Publish(new UploadDatabaseRequeueSkippedRecordEvent(this));

                App.AddHealthMetric(
                    metricName,
                    new Dictionary<string, long> { { "ReAddSkippedRecords", numSkipped } });
            }

            return numSkipped;
        }
        /// <summary>
        /// Retries the uploads that were ignored due to potential conflicts with iOS uploads.
        /// </summary>
        /// <returns></returns>
        public int RetryIgnoredDueToPotentialConflictsWithiOSUploads()
        {
            // Schedules that hold ignored-for-possible-conflict rows are found first; when there
            // are none, no transaction runs and 0 is returned.
            var scheduleInfoRecords = Read(conn => conn.Query<ScheduleInfo>("select distinct schedule_id from uploads where uploads.status = ?", TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads));
            if (!scheduleInfoRecords.Any())
            {
                return 0;
            }
            var scheduleIds = scheduleInfoRecords.Select(i => i.ScheduleId);
            var numRetried = TransactionWrite(conn =>
            {
                // One timestamp is shared by the upload and backup updates.
                var changed = DateTimeOffset.Now;

                // Schedule ids are escaped and written into the IN list as quoted literals.
                var retryQueryScheduleIds = string.Join(",", scheduleIds.Select(x => $"'{BaseDatabase.EscapeString(x)}'"));

                var uploadsRetryQuery = $"update uploads set status = ?, status_changed = ? where status = ? and  schedule_id in ({retryQueryScheduleIds})";
                // Only upload rows count toward the result and the metric; matching backup rows
                // are also moved to Waiting but not counted.
                var numRetried = conn.Execute(uploadsRetryQuery, TransferStatus.Waiting, changed, TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads);
                if (numRetried > 0)
                {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.IgnoredPossibleConflict, numRetried);
                }
                var backupRetryQuery = $"update backup set status = ?, status_changed = ? where status = ? and schedule_id in ({retryQueryScheduleIds})";
                conn.Execute(backupRetryQuery, TransferStatus.Waiting, changed, TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads);
                return numRetried;
            });
            return numRetried;
        }

        /// <summary>
        /// Cancels unfinished rows of the manual upload schedule, leaving rows in
        /// MultipartUploadCompleting alone; the cancel event is published whatever the count.
        /// </summary>
        public int CancelPendingUpload()
        {
            var numCancelled = Write(conn => conn.Execute("update uploads set status = ?, status_changed = ? where status < ?"
                + " and status <> ? and schedule_id = ?",
                TransferStatus.Canceled, DateTimeOffset.Now, FinalizedTransferStatusStartValue, TransferStatus.MultipartUploadCompleting, Constants.ManualUploadDefaultScheduleId));

            _eventService.Publish(new UploadDatabaseCancelPendingEvent(this));
            return numCancelled;
        }
        
        /// <summary>
        /// Marks the schedule's rows as paused through the shared helper.
        /// </summary>
        public int SuspendUploadsForSchedule(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return UpdateUploadSuspendReason(UploadSuspendedReason.SchedulePaused, scheduleId);
        }

        /// <summary>
        /// Clears the suspend reason; the shared helper also moves that schedule's Processing rows
        /// back to Waiting.
        /// </summary>
        public int ResumeUploadsForSchedule(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return UpdateUploadSuspendReason(UploadSuspendedReason.None, scheduleId);
        }

        /// <summary>
        /// With no schedule id, the helper applies to every schedule except manual upload.
        /// </summary>
        public int SuspendAllUploads()
        {
            return UpdateUploadSuspendReason(UploadSuspendedReason.SchedulePaused);
        }
        
        /// <summary>
        /// Runs two passes over uploads for one reason, both excluding the manual upload schedule
        /// and optionally limited to one schedule, and returns the rows touched.
        /// </summary>
        private int UpdateUploadSuspendReason(UploadSuspendedReason reason, string scheduleId = null)
        {
            (string, object[]) SchedulePredicate(string query, List<object> parameters)
            {
                // The schedule filter and its parameter are appended after the existing arguments,
                // so placeholders stay in order; a null or empty id adds nothing.
                if (string.IsNullOrEmpty(scheduleId))
                {
                    return (query, parameters.ToArray());
                }

                query += $" and schedule_id = ?";
                parameters.Add(scheduleId);

                return (query, parameters.ToArray());
            }

            // update all non-processing, un-finalized records for schedule except the manual upload virtual schedule
            var queryArguments = new List<object> {DateTimeOffset.Now, reason, FinalizedTransferStatusStartValue, TransferStatus.Processing, Constants.ManualUploadDefaultScheduleId };
            // First pass: unfinished rows that are not Processing get the reason and a new
            // status_changed while keeping their status.
            var (migratedQuery, migratedQueryParams) = SchedulePredicate(@"update uploads
                                    set
                                        status_changed = ?,
                                        suspended_reason = ?
                                    where
                                        status < ?
                                        and status <> ?
                                        and schedule_id <> ?", queryArguments);
            // The two passes are separate writes, not one transaction.
            var updateResult = Write(conn => conn.Execute(migratedQuery, migratedQueryParams));

            // move processing records for schedule back to waiting, except the manual upload virtual schedule
            queryArguments = new List<object> { TransferStatus.Waiting, DateTimeOffset.Now, reason, TransferStatus.Processing, Constants.ManualUploadDefaultScheduleId };
            // Second pass: Processing rows move to Waiting with the reason, which also happens on
            // resume with reason None.
            var (waitingQuery, queryParams) = SchedulePredicate(@"update uploads
                                    set
                                        status = ?,
                                        status_changed = ?,
                                        suspended_reason = ?
                                    where
                                        status = ?
                                        and schedule_id <> ?", queryArguments);
            var result = Write(conn => conn.Execute(waitingQuery, queryParams));

            // Only a pause counts these moved rows as restarted uploads.
            if (result > 0 && reason == UploadSuspendedReason.SchedulePaused)
            {
                //Health metric for paused uploads that were processing
                App.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, result);
            }

            // A row is counted at most once across the passes, since the first pass skips
            // Processing rows.
            return result + updateResult;
        }

        /// <summary>
        /// Cleanups the backup and uploads table for schedule.
        /// </summary>
        /// <param name="scheduleId">The schedule identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// scheduleId
        /// </exception>
        public int CleanupBackupAndUploadsTableForSchedule(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Wraps the shared delete in its own transaction.
            return TransactionWrite(conn => CleanupBackupAndUploadsTableForSchedule(scheduleId, conn));
        }

        private int CleanupBackupAndUploadsTableForSchedule(string scheduleId, SQLiteConnection conn)
        {
            int result = 0;

            // Removes all rows of the schedule from both tables, finished or not, and returns the
            // combined count.
            result += conn.Execute("delete from uploads where schedule_id = ?", scheduleId);
            result += conn.Execute("delete from backup where schedule_id = ?", scheduleId);

            return result;
        }

        /// <summary>
        /// Removes uploads for file paths that have been excluded or when schedules have been removed.
        /// </summary>
        public int CleanupBackupAndUploadsTable()
        {
            // cleanup backup and uploads table for all schedules
            var allScheduleRecords = AutofacExtensions.TryInvoke(_schedulesManager)?.ListSchedules().ToList();

            // A schedules manager that cannot be resolved gives null, and the cleanup is skipped
            // with 0.
            if (allScheduleRecords == null)
            {
                return 0;
            }

            return TransactionWrite(conn =>
            {
                int result = 0;
                // Known schedule ids are written as double-quoted values with embedded quotes
                // doubled. With no schedules the list is empty; SQLite accepts NOT IN () as true,
                // so every upload row outside manual upload and every backup row is deleted.
                var validIdSet = string.Join(",", allScheduleRecords.Select(x => $"\"{x.ScheduleId?.Replace("\"", "\"\"")}\""));
                // Manual upload rows are excluded from this delete explicitly.
                var deleteNotManualUpploadQuery = "delete from uploads where schedule_id != ? and schedule_id not in (" + validIdSet + ")";
                result += conn.Execute(deleteNotManualUpploadQuery, Constants.ManualUploadDefaultScheduleId);
                var deleteBackupQuery = "delete from backup where schedule_id not in (" + validIdSet + ")";
                result += conn.Execute(deleteBackupQuery);

                // Drops rows whose path does not start with their upload_root; a null upload_root
                // makes the test null, so such rows stay.
                var deleteInvalidUploadsQuery = $"delete from uploads where path not like upload_root || \"%\" ";
                result += conn.Execute(deleteInvalidUploadsQuery);

                // Each listed schedule then has its pause state applied again, which also moves
                // its Processing rows to Waiting.
                foreach (var record in allScheduleRecords)
                {
                    if (record.IsPaused)
                    {
                        result += SuspendUploadsForSchedule(record.ScheduleId);
                    }
                    else
                    {
                        result += ResumeUploadsForSchedule(record.ScheduleId);
                    }
                }

                return result;
            });
        }

        public void UpdateExternalDrivePath(string scheduleId, string oldSchedulePath, string newSchedulePath)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            if (oldSchedulePath == null)
            {
                throw new ArgumentNullException(nameof(oldSchedulePath));
            }

            if (newSchedulePath == null)
            {
                throw new ArgumentNullException(nameof(newSchedulePath));
            }

            TransactionWrite(conn =>
            {
                // Both paths are normalized without a trailing slash so the prefix length used
                // below lines up.
                var normalizedNewPath = PathEx.NormalizePathWithoutTrailingSlash(newSchedulePath);
                var normalizedOldPath = PathEx.NormalizePathWithoutTrailingSlash(oldSchedulePath);

                // update backup schedule paths descendants.
                var backupSql = "update backup set schedule_path = ? where schedule_id = ? and schedule_path = ?;";
                // Only backup rows whose schedule_path equals the old path exactly change;
                // relative paths stay as they are.
                conn.Execute(backupSql, normalizedNewPath, scheduleId, normalizedOldPath);

                // update upload paths
                var updateUploadsSql = "update uploads set upload_root = ?, path = ? || substr(path, length(?) + 1) where schedule_id = ?;";
                // Every upload row of the schedule gets the new root, stored as passed rather than
                // normalized, and a path built from the new prefix plus what follows the old one.
                // Example: old E:\Photos, new F:\Photos and path E:\Photos\a.jpg give F:\Photos
                // followed by \a.jpg. Rows are not checked for starting with the old path.
                conn.Execute(updateUploadsSql, newSchedulePath, normalizedNewPath, normalizedOldPath, scheduleId);

                return true;
            });
        }

        /// <summary>
        /// Resets any records that are either processing or retrying to the waiting state.
        /// </summary>
        /// <param name="scheduleId">The schedule identifier.</param>
        /// <returns></returns>
        public int ResetNonFinalizedToWaiting(string scheduleId = null)
        {
            var result = TransactionWrite(conn =>
            {
                // A null scheduleId makes '? is NULL' true for every row, so all schedules are
                // reset; otherwise only the given schedule.
                var processingBackupRecords = conn.Query<AutoSaveRecord>(
                    "select * from backup where (status = ? or status = ?) and (? is NULL OR schedule_id = ?)"
                    , TransferStatus.Processing, TransferStatus.Retrying, scheduleId, scheduleId);

                // Backup rows are changed in memory, written back with UpdateAll, and published in
                // one commit event.
                if (processingBackupRecords.Any())
                {
                    var now = DateTimeOffset.Now;
                    foreach (var prdRecord in processingBackupRecords)
                    {
                        prdRecord.Status = TransferStatus.Waiting;
                        prdRecord.StatusChanged = now;
                    }
                    var backupCommittedRecords = conn.UpdateAll(processingBackupRecords);
                    if (backupCommittedRecords > 0)
                    {
                        _backupEventService.Publish(processingBackupRecords.ToCommitEvent());
                    }
                }

                // Processing and Retrying uploads are reset by separate statements so each gets
                // its own restart metric; both clear retry_timer_start.
                var numProcessing = conn.Execute("update uploads set status = ?, status_changed = ?, retry_timer_start = null where status = ? and (? is NULL OR schedule_id = ?)", TransferStatus.Waiting, DateTimeOffset.Now, TransferStatus.Processing, scheduleId, scheduleId);
                //HEALTH METRIC -- Retried uploads
                if (numProcessing > 0)
                {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Processing, numProcessing);
                }

                var numRetrying = conn.Execute("update uploads set status = ?, status_changed = ?, retry_timer_start = null where status = ? and (? is NULL OR schedule_id = ?)", TransferStatus.Waiting, DateTimeOffset.Now, TransferStatus.Retrying, scheduleId, scheduleId);
                if (numRetrying > 0)
                {
                    App.AddHealthMetric(HealthMetrics.UploadRestarted.Retrying, numRetrying);
                }
                return numProcessing + numRetrying;
            });
            // The reset event goes out whether or not anything changed.
            _eventService.Publish(new UploadDatabaseResetProcessingEvent(this));
            return result;
        }

        /// <summary>
        /// Clears the local id and retry timer on unfinished rows with the record's path and
        /// destination; the in-memory record is not changed.
        /// </summary>
        public bool ResetLocalId([NotNull]UploadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            var query = $"update uploads set local_id = null, retry_timer_start = null where path = ? and {destinationPredicate} and status < ?";
            var path = record.Path;

            return Write(conn => conn.Execute(query, path, FinalizedTransferStatusStartValue) >= 1);
        }

        /// <summary>
        /// Gives unfinished rows for the record's path and destination a new local id, a 32-digit
        /// hex GUID without hyphens, and its creation time, updating the record only on success.
        /// The ref is never reassigned; only the object's fields change.
        /// </summary>
        public bool GenerateLocalId([NotNull]ref UploadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }
            
            string newLocalId = Guid.NewGuid().ToString("n");
            var now = DateTimeOffset.Now;
            var destinationPredicate = GetDestinationNodeIdPredicate(record.DestinationNodeId);
            var query = $"update uploads set local_id = ?, local_id_created = ?, retry_timer_start = null where path = ? and {destinationPredicate} and status < ?";
            var path = record.Path;
            var result = Write(conn => conn.Execute(query, newLocalId, now, path, FinalizedTransferStatusStartValue) >= 1);
            if (result)
            {
                record.LocalId = newLocalId;
                record.LocalIdCreated = now;
            }            
            return result;
        }
        
        /// <summary>
        /// Builds one select over uploads from optional filters; values are bound as parameters
        /// except the status list, the retriable error codes and the order column, which are
        /// written into the text.
        /// </summary>
        public IReadOnlyCollection<UploadRecord> GetAll(DateTimeOffset cutOffDate = default,
            TransferStatus? transferStatus = default,
            TransferError? transferError = default, int? count = default(int?),
            bool filterRetries = false, bool includeRetriableErrors = false, bool filterScheduleId = false,
            string scheduleId = Constants.ManualUploadDefaultScheduleId, UploadSuspendedReason? suspendedReason = default,
            FileSizeFilter? fileSizeFilter = default, OrderByClause? orderByClause = default, bool excludeDeferredUploads = false, bool excludeSkipped = false, TargetType? targetType = default, ContentType? contentType = default)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // includeRetriableErrors is meant only with a filter that contains Errored;
            // Assume.ShouldNotHappen flags the mismatch without stopping the query.
            if (includeRetriableErrors)
            {
                if (transferStatus == null || !transferStatus.Value.HasFlag(TransferStatus.Errored))
                {
                    Assume.ShouldNotHappen("Should only pass true to includeRetriableErrors if the TransferStatus filter includes Errored items");
                }
            }

            // A transferError given without transferStatus reaches transferStatus.Value, which
            // throws for a null nullable, so callers must pass both.
            if (transferError != null && !transferStatus.Value.HasFlag(TransferStatus.Errored))
            {
                Assume.ShouldNotHappen("TransferError can only have a value when TransferStatus is Errored");
            }
            var queryParams = new List<object>();

            var querybuilder = new StringBuilder();
            // The default cutOffDate is DateTimeOffset.MinValue, so by default status_changed
            // excludes nothing.
            querybuilder.Append("select * from uploads where status_changed >= ?");
            queryParams.Add(cutOffDate);
            // Rows with a next_retry in the future are left out; now comes from the injected
            // clock.
            if (filterRetries)
            {
                querybuilder.Append(" and (next_retry is null or next_retry <= ?)");
                queryParams.Add(_clock.Now);
            }

            if (transferStatus != null)
            {
                // TransferStatus is read as a flag set: each enum value contained in the filter
                // adds one 'status = n' test, and the tests are joined with or.
                var statusFilter = Enum.GetValues(typeof(TransferStatus))
                    .Cast<TransferStatus>()
                    .Where(s => transferStatus.Value.IsFlagSet(s))
                    .Cast<int>()
                    .Select(s => $"status = {s}");

                querybuilder.Append(" and (" + string.Join(" or ", statusFilter));

                if (includeRetriableErrors)
                {
                    // Retriable errors adds Waiting rows that still carry an error code other than
                    // None, OutOfStorage or FileNotFound, inside the same parentheses as the
                    // status tests.
                    querybuilder.Append($" or (status = {(int) TransferStatus.Waiting} and error_code not in ({(int) TransferError.None}, {(int) TransferError.OutOfStorage}, {(int) TransferError.FileNotFound}))");
                }

                querybuilder.Append(")");
            }

            if (transferError != null)
            {
                querybuilder.Append(" and error_code = ?");
                queryParams.Add(transferError);
            }

            if (targetType != null)
            {
                querybuilder.Append(" and type = ?");
                queryParams.Add(targetType);
            }

            if (contentType != null)
            {
                querybuilder.Append(" and content_type = ? ");
                queryParams.Add(contentType);
            }

            // excludeSkipped drops rows that were filtered out by content type.
            if (excludeSkipped)
            {
                querybuilder.Append($" and retry_reason <> ?");
                queryParams.Add(RetryReason.ContentTypeFiltered);
            }

            // scheduleId filters only when filterScheduleId is true; with the default false, rows
            // from every schedule come back.
            if (filterScheduleId)
            {
                querybuilder.Append(" and schedule_id = ?");
                queryParams.Add(scheduleId);
            }

            if (suspendedReason != null)
            {
                querybuilder.Append(" and suspended_reason = ?");
                queryParams.Add(suspendedReason);
            }

            // Large files are at or above FileSizeThreshold and small ones below it; the threshold
            // is bound once for whichever test was added.
            if(fileSizeFilter != null)
            {
                if(fileSizeFilter == FileSizeFilter.LargeFile)
                {
                    querybuilder.Append(" and size >=  ?");
                }
                if (fileSizeFilter == FileSizeFilter.SmallFile)
                {
                    querybuilder.Append(" and size <  ?");
                }

                queryParams.Add(_appSettings.FileSizeThreshold);
            }

            if(excludeDeferredUploads)
            {
                querybuilder.Append($" and retry_reason <> ?");
                queryParams.Add(RetryReason.DeferredUploads);
            }

            // Order is ascending when Order holds its default value and descending otherwise.
            if(orderByClause != null)
            {
                // The column name is written into the SQL as a quoted identifier, with embedded
                // quotes doubled.
                querybuilder.Append($" order by \"{orderByClause.Value.ColumnName.Replace("\"", "\"\"")}\" {(orderByClause.Value.Order == default ? "asc" : "desc") }");
            }

            // count becomes a LIMIT; with no count, all matching rows come back.
            if (count != null)
            {
                querybuilder.Append(" limit ?");
                queryParams.Add(count.Value);
            }

            return Read(conn => conn.Query<UploadRecord>(querybuilder.ToString(), queryParams.ToArray())) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Database.ManualUpload.UploadRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetAll(System.DateTimeOffset,System.Nullable`1<Amazon.CloudDrive.Database.TransferStatus>,System.Nullable`1<Amazon.CloudDrive.Database.TransferError>,System.Nullable`1<System.Int32>,System.Boolean,System.Boolean,System.Boolean,System.String,System.Nullable`1<Amazon.CloudDrive.Database.UploadSuspendedReason>,System.Nullable`1<Amazon.CloudDrive.Database.ManualUpload.FileSizeFilter>,System.Nullable`1<Amazon.CloudDrive.Database.ManualUpload.OrderByClause>,System.Boolean,System.Boolean,System.Nullable`1<Amazon.CloudDrive.Services.TargetType>,System.Nullable`1<Amazon.CloudDrive.Database.ContentType>)' is null.");
        }

        /// <summary>
        /// Per schedule and content type, counts rows and sums sizes in six buckets: in progress,
        /// queued, completed, suspended, canceled and failed. Waiting rows go to suspended when
        /// paused and to queued otherwise; statuses in no list, such as Skipped, add to no bucket.
        /// The format arguments fill placeholders by position, so each status list and alias must
        /// stay in step with its index.
        /// </summary>
        private static readonly string GlobalStatsQuery = string.Format(@"
            select 
	            u.schedule_id as ScheduleId,
	            u.content_type as ContentType,
	            sum(case when u.status in ({0}, {1}, {2}, {3}) then 1 else 0 end) as {4},
	            sum(case when u.status in ({5}, {6}, {7}, {8}) then u.size else 0 end) as {9},
	            
	            sum(case when u.status = {10} and u.suspended_reason <> {11} then 1 else 0 end) as {12},
	            sum(case when u.status = {13} and u.suspended_reason <> {14} then u.size else 0 end) as {15},
	            
	            sum(case when u.status in ({16}, {17}, {18}) then 1 else 0 end) as {19},
	            sum(case when u.status in ({20}, {21}, {22}) then u.size else 0 end) as {23},
	            
	            sum(case when u.status = {24} and u.suspended_reason = {25} then 1 else 0 end) as {26},
	            sum(case when u.status = {27} and u.suspended_reason = {28} then u.size else 0 end) as {29},

                sum(case when u.status = {30} then 1 else 0 end) as {31},
	            sum(case when u.status = {32} then u.size else 0 end) as {33},
	            
	            sum(case when u.status = {34} then 1 else 0 end) as {35},
	            sum(case when u.status = {36} then u.size else 0 end) as {37}
            from uploads u
            group by u.schedule_id, u.content_type
        ",
            (int)TransferStatus.Processing,
            (int)TransferStatus.Completing,
            (int)TransferStatus.Retrying,
            (int)TransferStatus.MultipartUploadCompleting,
            "InProgressCount",
            (int)TransferStatus.Processing,
            (int)TransferStatus.Completing,
            (int)TransferStatus.Retrying,
            (int)TransferStatus.MultipartUploadCompleting,
            "InProgressBytes",
            (int)TransferStatus.Waiting,
            (int)UploadSuspendedReason.SchedulePaused,
            "QueuedCount",
            (int)TransferStatus.Waiting,
            (int)UploadSuspendedReason.SchedulePaused,
            "QueuedBytes",
            (int)TransferStatus.Completed, 
            (int)TransferStatus.Ignored,
            (int)TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads,
            "CompletedCount",
            (int)TransferStatus.Completed,
            (int)TransferStatus.Ignored,
            (int)TransferStatus.IgnoredDueToPotentialConflictWithiOSUploads,
            "CompletedBytes",
            (int)TransferStatus.Waiting,
            (int)UploadSuspendedReason.SchedulePaused,
            "SuspendedCount",
            (int)TransferStatus.Waiting,
            (int)UploadSuspendedReason.SchedulePaused,
            "SuspendedBytes",
            (int)TransferStatus.Canceled,
            "CanceledCount",
            (int)TransferStatus.Canceled,
            "CanceledBytes",
            (int)TransferStatus.Errored,
            "FailedCount",
            (int)TransferStatus.Errored,
            "FailedBytes");

        /// <summary>
        /// Runs the prebuilt statistics query; the aliases are the column names read into
        /// BackupTransferStatsValue.
        /// </summary>
        public IEnumerable<BackupTransferStatsValue> GetGlobalStats() => Read(conn =>
        {
            return conn.Query<BackupTransferStatsValue>(GlobalStatsQuery);
        }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Infrastructure.State.Transfer.Stats.BackupTransferStatsValue> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetGlobalStats()' is null.");

        /// <summary>
        /// Counts unfinished rows with no suspend reason, optionally for one schedule and changed
        /// since cutOffDate.
        /// </summary>
        public int GetRemainingFilesAndFoldersCount(bool filterScheduleId = false, string scheduleId = Constants.ManualUploadDefaultScheduleId, DateTimeOffset cutOffDate = default(DateTimeOffset))
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Read(conn => GetRemainingFilesAndFoldersCount(conn, filterScheduleId, scheduleId, cutOffDate));
        }

        private int GetRemainingFilesAndFoldersCount(SQLiteConnection conn, bool filterScheduleId = false, string scheduleId = Constants.ManualUploadDefaultScheduleId, DateTimeOffset cutOffDate = default(DateTimeOffset), UploadSuspendedReason suspendedReason = UploadSuspendedReason.None)
        {
            var queryString = new StringBuilder("select count(*) from uploads where status < ? and suspended_reason = ?");
            var queryParams = new List<object> { FinalizedTransferStatusStartValue, suspendedReason };
            if (filterScheduleId)
            {
                queryString.Append(" and schedule_id = ?");
                queryParams.Add(scheduleId);
            }

            // The date filter is added only for a cutoff later than MinValue, the default.
            if (cutOffDate > DateTimeOffset.MinValue)
            {
                queryString.Append(" and status_changed >= ? ");
                queryParams.Add(cutOffDate);
            }

            return conn.ExecuteScalar<int>(queryString.ToString(), queryParams.ToArray());
        }

        public TransferRemainingStats GetTransferRemainingStats(bool filterScheduleId = false, string scheduleId = Constants.ManualUploadDefaultScheduleId, DateTimeOffset cutOffDate = default(DateTimeOffset), UploadSuspendedReason? suspendedReason = null)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            return Read(conn => GetTransferRemainingStats(conn, filterScheduleId, scheduleId, cutOffDate, suspendedReason)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Database.TransferRemainingStats Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetTransferRemainingStats(System.Boolean,System.String,System.DateTimeOffset,System.Nullable`1<Amazon.CloudDrive.Database.UploadSuspendedReason>)' is null.");
        }

        private TransferRemainingStats GetTransferRemainingStats(SQLiteConnection conn, bool filterScheduleId = false, string scheduleId = Constants.ManualUploadDefaultScheduleId, DateTimeOffset cutOffDate = default(DateTimeOffset), UploadSuspendedReason? suspendedReason = null, bool excludeDeferredUploads = false, bool excludeSkipped = true)
        {
            // count() and total(size) yield one row even when nothing matches, and total gives 0.0
            // rather than null, so Single below has a row to return.
            var queryString = new StringBuilder("select count() as 'TransferRemainingCount', total(size) as 'TransferRemainingBytes' from uploads where status < ?");
            var queryParams = new List<object> { FinalizedTransferStatusStartValue };
            if (filterScheduleId)
            {
                queryString.Append(" and schedule_id = ?");
                queryParams.Add(scheduleId);
            }

            if (suspendedReason != null)
            {
                queryString.Append(" and suspended_reason = ?");
                queryParams.Add(suspendedReason);
            }

            if (cutOffDate > DateTimeOffset.MinValue)
            {
                queryString.Append(" and status_changed >= ?");
                queryParams.Add(cutOffDate);
            }

            if(excludeDeferredUploads)
            {
                queryString.Append(" and retry_reason <> ?");
                queryParams.Add(RetryReason.DeferredUploads);
            }

            // excludeSkipped defaults to true here, so content-type-filtered rows are left out of
            // the remaining totals; the public overload keeps that default.
            if (excludeSkipped)
            {
                queryString.Append(" and retry_reason <> ?");
                queryParams.Add(RetryReason.ContentTypeFiltered);
            }

            var result = conn.Query<TransferRemainingStats>(queryString.ToString(), queryParams.ToArray());
            return result.Single();
        }

        private string GetDestinationNodeIdPredicate(string destinationNodeId)
        {
            // Blocks on the root node task. A missing, blank or root destination matches rows
            // stored with either null or the root id, so rows saved both ways are found together;
            // any other id must match exactly.
            var rootNodeid = _nodeService.GetRootNode().Result?.NodeId;
            if (string.IsNullOrWhiteSpace(destinationNodeId) || destinationNodeId == rootNodeid)
            {
                return $"(destination_node_id is null or destination_node_id = \"{rootNodeid?.Replace("\"", "\"\"")}\")";
            }

            // Ids are written into the SQL as double-quoted values with embedded quotes doubled.
            return $"destination_node_id = \"{destinationNodeId.Replace("\"", "\"\"")}\"";
        }

		/// <summary>
		/// Determines if there are any completed videos.
		/// </summary>
		/// <returns></returns>
		public bool HasCompletedVideoUploads() => Read(conn =>
		{
			var hasCompletedVideo = false;
			// SQL narrows the rows to completed or ignored files; MimeMapping then checks each
			// path in memory and stops at the first video.
			var records = conn.Table<UploadRecord>().Where(r => r.TargetType == TargetType.File && (r.Status == TransferStatus.Completed || r.Status == TransferStatus.Ignored));
			foreach (var record in records)
			{
				if (MimeMapping.IsVideoType(record.Path))
				{
					hasCompletedVideo = true;
					break;
				}
			}

			return hasCompletedVideo;
		});

        /// <summary>
        /// Gets the completing multipart uploads.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        public IEnumerable<UploadRecord> GetCompletingMultipartUploads(int limit) => GetAll(transferStatus: TransferStatus.MultipartUploadCompleting, count: limit, filterRetries: true) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.UploadRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetCompletingMultipartUploads(System.Int32)' is null.");

        /// <summary>
        /// Large manual upload rows that already have a node id and an upload id and have not
        /// reached MultipartUploadCompleting; this filter runs in memory after GetAll.
        /// </summary>
        public IEnumerable<UploadRecord> GetManualMultipartUploads() => GetAll(filterScheduleId: true, fileSizeFilter: FileSizeFilter.LargeFile).Where(record => record.NodeId != null && record.UploadId != null && record.Status < TransferStatus.MultipartUploadCompleting) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.UploadRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetManualMultipartUploads()' is null.");

        /// <summary>
        /// Same selection as the manual form, for the given schedule.
        /// </summary>
        public IEnumerable<UploadRecord> GetScheduledMultipartUploads([NotNull] string scheduleId) => GetAll(filterScheduleId: true, fileSizeFilter: FileSizeFilter.LargeFile, scheduleId: scheduleId).Where(record => record.NodeId != null && record.UploadId != null && record.Status < TransferStatus.MultipartUploadCompleting) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.UploadRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetScheduledMultipartUploads(System.String)' is null.");
        

        /// <summary>
        /// Returns all rows in the backup table for the given schedule id
        /// </summary>
        /// <param name="scheduleId">the schedule ID</param>
        /// <param name="childrenOfRelativePath">if not null, fetch only children of this directory. This is a performance optimization to avoid loading all the rows in a schedule when we are only interested in children of a directory.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public IEnumerable<AutoSaveRecord> GetRecordsForScheduleId(string scheduleId, string childrenOfRelativePath = null)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            var selectQuery = "select * from backup where schedule_id = ?";
            var queryArgs = new List<object> { scheduleId };
            // With a child path, the filter keeps the directory row and every row whose
            // relative_path starts with the text; it is a plain prefix test, so 'Docs' also picks
            // up 'Docs2'.
            if(!string.IsNullOrWhiteSpace(childrenOfRelativePath))
            {
                selectQuery += " AND (relative_path = ? or relative_path like ? || '%')";
                queryArgs.Add(childrenOfRelativePath);
                queryArgs.Add(childrenOfRelativePath);
            }

            return Read(conn => conn.Query<AutoSaveRecord>(selectQuery, queryArgs.ToArray()).AsReadOnly()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Database.ManualUpload.AutoSaveRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetRecordsForScheduleId(System.String,System.String)' is null.");
        }

        /// <summary>
        /// Saves the automatic save record.
        /// </summary>
        /// <param name="uploadRecord">The upload record.</param>
        /// <param name="autoSaveRecord">The automatic save record.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// uploadRecord
        /// or
        /// autoSaveRecord
        /// </exception>
        public bool SaveAutoSaveRecord(UploadRecord uploadRecord, AutoSaveRecord autoSaveRecord)
        {
            if (uploadRecord == null)
            {
                throw new ArgumentNullException(nameof(uploadRecord));
            }

            if (autoSaveRecord == null)
            {
                throw new ArgumentNullException(nameof(autoSaveRecord));
            }

            // The upload row is saved first and the backup row second in one transaction; only the
            // backup save's row count decides the result.
            var result = TransactionWrite(conn =>
            {
                InternalSaveUploadRecord(uploadRecord, conn);
                return InternalSaveAutoSaveRecord(autoSaveRecord, conn);
            }) == 1;

            if (result)
            {
                // The commit event is sent only when the backup save wrote exactly one row.
                _backupEventService.Publish(autoSaveRecord.ToCommitEvent());
            }

            return result;
        }

        /// <summary>
        /// Deletes the automatic save record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">record</exception>
        public bool DeleteAutoSaveRecord(AutoSaveRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Deletes by primary key and sends a delete event only when exactly one row went.
            var result = Write(conn => conn.Delete(record)) == 1;
            if (result)
            {
                _backupEventService.Publish(record.ToDeleteEvent());
            }

            return result;
        }

        /// <summary>
        /// Deletes the specified records.
        /// </summary>
        /// <param name="records">The records.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">records</exception>
        public int DeleteAutoSaveRecords(IEnumerable<AutoSaveRecord> records)
        {
            if (records == null)
            {
                throw new ArgumentNullException(nameof(records));
            }

            // An empty sequence returns before any SQL is built.
            if (!records.Any())
            {
                return 0;
            }

            // Ids are joined into the IN list as integers.
            var deleteQuery = "delete from backup where id in (" + string.Join(",", records.Select(x => x.Id)) + ")";
            var result = Write(conn => conn.Execute(deleteQuery));
            
            // One delete event per schedule is sent for all the given records, whatever the delete
            // count was.
            foreach (var schedule in records.GroupBy(r => r.ScheduleId))
            {
                _backupEventService.Publish(schedule.ToDeleteEvent());
            }

            return result;
        }

        /// <summary>
        /// Deletes all the backup records by schedule id.
        /// </summary>
        /// <param name="scheduleId">The schedule ID</param>
        public int DeleteAutoSaveRecordsForScheduleId(string scheduleId)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // The requery event goes out only when rows were removed.
            var result = Write(conn => conn.Execute("delete from backup where schedule_id = ?", scheduleId));

            if (result > 0)
            {
                _backupEventService.Publish(new BackupRequerySuggested(scheduleId));
            }

            return result;
        }

        /// <summary>
        /// Called to delete all autosave records when the schedule path has changed.
        /// </summary>
        /// <param name="currentPath">The new local path.</param>
        /// <param name="schedulePath">The original schedule path.</param>
        /// <param name="scheduledId">The automatic backup identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// currentPath
        /// or
        /// schedulePath
        /// or
        /// scheduledId
        /// </exception>
        public int DeleteAutoSaveRecordsByLocalPath(string currentPath, string schedulePath, string scheduledId)
        {
            if (currentPath == null)
            {
                throw new ArgumentNullException(nameof(currentPath));
            }

            if (schedulePath == null)
            {
                throw new ArgumentNullException(nameof(schedulePath));
            }

            if (scheduledId == null)
            {
                throw new ArgumentNullException(nameof(scheduledId));
            }

            // Finds backup rows under schedulePath whose relative_path starts with the last name
            // in currentPath, then deletes them through DeleteAutoSaveRecords. Example:
            // C:\Data\Pictures gives the pattern 'Pictures%', which also matches 'Pictures2'.
            var autoSaveRecords = Read(conn => conn.Query<AutoSaveRecord>("select * from backup where schedule_path = ? and relative_path like ? || '%' and schedule_id = ?", schedulePath, PathEx.GetFileName(currentPath), scheduledId));
            return DeleteAutoSaveRecords(autoSaveRecords);
        }
        
        /// <summary>
        /// Gets the records in the given directory as well as all it's immediate children for a given schedule id
        /// </summary>
        /// <param name="scheduleId">the schedule id</param>
        /// <param name="parentPath"> the parent path of the directory we plan to search (mac style, path separator is /) for instance 'Documents/work' </param>
        /// <exception cref="ArgumentNullException"></exception>
        public IReadOnlyCollection<AutoSaveRecord> GetCurrentDirectoryAndImmediateChildrenRecords(string scheduleId, string parentPath)
        {
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            if (parentPath == null)
            {
                throw new ArgumentNullException(nameof(parentPath));
            }

            // parentPath is compared with schedule_path joined to the relative path, not with the
            // relative path alone. Example: with schedule_path '/data', passing '/data' returns
            // the schedule root row and the rows directly under it, since '/data' plus '/' plus ''
            // trims back to '/data'.
            return Read(conn => conn.Query<AutoSaveRecord>(ImmediateChildrenRecordsBaseQuery, scheduleId, PathEx.DirectorySeparatorString, PathEx.DirectorySeparatorString, parentPath, PathEx.DirectorySeparatorString, PathEx.DirectorySeparatorString, parentPath).AsReadOnly()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Database.ManualUpload.AutoSaveRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetCurrentDirectoryAndImmediateChildrenRecords(System.String,System.String)' is null.");
        }

        /// <summary>
        /// Returns all the backup records with the specified paths 
        /// </summary>
        /// <param name="paths">The list of paths.</param>
        /// <param name="scheduleId">the schedule id we should look under</param>
        /// <exception cref="ArgumentNullException"></exception>
        public IReadOnlyCollection<AutoSaveRecord> GetAutoSaveRecordsByPath(IEnumerable<string> paths, string scheduleId)
        {
            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // Each row's full path, with trailing separators trimmed, must equal one of the given
            // paths; the paths are escaped and quoted but not normalized, so they must already
            // lack a trailing separator. An empty list gives an empty IN list and no rows.
            var query = $"select * from backup where schedule_id = ? and rtrim(schedule_path || '{PathEx.DirectorySeparatorString}' || relative_path, '{PathEx.DirectorySeparatorString}' ) in ({string.Join(",", paths.Select(x => $"'{BaseDatabase.EscapeString(x)}'"))})";
            return Read(conn => conn.Query<AutoSaveRecord>(query, scheduleId).AsReadOnly()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Database.ManualUpload.AutoSaveRecord> Amazon.CloudDrive.Database.ManualUpload.ManualUploadDatabase::GetAutoSaveRecordsByPath(System.Collections.Generic.IEnumerable`1<System.String>,System.String)' is null.");
        }


        /// <summary>
        /// Gets the automatic save record by the path as well as the schedule id.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="scheduleId">The schedule identifier.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// path
        /// or
        /// scheduleId
        /// </exception>
        [CanBeNull]
        public AutoSaveRecord GetAutoSaveRecordByLocalPath(string path, string scheduleId)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId));
            }

            // The path is normalized without a trailing slash before matching either the schedule
            // root or a full row path.
            return Read(conn => GetAutoSaveRecordByLocalPath(conn, PathEx.NormalizePathWithoutTrailingSlash(path), scheduleId));
        }

        /// <summary>
        /// Saves the specified automatic save records in a transaction.
        /// </summary>
        /// <param name="uploadRecords">The upload records.</param>
        /// <param name="autoSaveRecords">The automatic save records.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// uploadRecords
        /// or
        /// autoSaveRecords
        /// </exception>
        public int SaveAutoSaveRecords(IEnumerable<UploadRecord> uploadRecords, IEnumerable<AutoSaveRecord> autoSaveRecords)
        {
            if (uploadRecords == null)
            {
                throw new ArgumentNullException(nameof(uploadRecords));
            }

            if (autoSaveRecords == null)
            {
                throw new ArgumentNullException(nameof(autoSaveRecords));
            }

            // committedRecords is filled inside the transaction and read afterwards to publish one
            // commit event.
            var committedRecords = new List<AutoSaveRecord>();

            var result = TransactionWrite(conn =>
            {
                // Upload rows are saved first; their own row counts are not part of the result.
                foreach (var uploadRecord in uploadRecords)
                {
                    InternalSaveUploadRecord(uploadRecord, conn);
                }

                // Only backup records that wrote exactly one row are counted and published.
                committedRecords.AddRange(autoSaveRecords.Where(autoSaveRecord => InternalSaveAutoSaveRecord(autoSaveRecord, conn) == 1));

                return committedRecords.Count;
            });

            if (result > 0)
            {
                _backupEventService.Publish(committedRecords.ToCommitEvent());
            }

            return result;
        }

        /// <summary>
        /// Internal logic to save backup record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="conn">The database connection.</param>
        /// <returns></returns>
        protected static int InternalSaveAutoSaveRecord(AutoSaveRecord record, SQLiteConnection conn)
        {
            // Existence is checked on schedule_path, relative_path and schedule_id, the
            // UIX_autosave_record columns. Update goes by primary key, so an existing row changes
            // only when the passed record carries that row's id; otherwise 0 is returned.
            if (!conn.Table<AutoSaveRecord>().Where(x => x.SchedulePath == record.SchedulePath && x.RelativePath == record.RelativePath && x.ScheduleId == record.ScheduleId).Any())
            {
                return conn.Insert(record);
            }
            return conn.Update(record);
        }

        /// <summary>
        /// Gets the automatic save record by local path.
        /// </summary>
        /// <param name="conn">The database connection.</param>
        /// <param name="path">The path.</param>
        /// <param name="scheduleId">The schedule identifier.</param>
        /// <returns></returns>
        private static AutoSaveRecord GetAutoSaveRecordByLocalPath(SQLiteConnection conn, string path, string scheduleId)
        {
            // Matches the schedule root row when path equals schedule_path, or any row whose
            // schedule_path, separator and relative_path spell path; the separator here is the
            // platform's.
            return conn.Query<AutoSaveRecord>("select * from backup where schedule_id = ? and (schedule_path = ? or schedule_path || ? || relative_path = ?)", scheduleId, path, Path.DirectorySeparatorChar.ToString(), path).FirstOrDefault();
        }
        
        /// <summary>
        /// Updates the automatic save related record and logs cloud node information from completing.
        /// </summary>
        /// <param name="conn">The connection.</param>
        /// <param name="record">The record.</param>
        /// <param name="node">The node.</param>
        private void UpdateAutoSaveRecordWithNode(SQLiteConnection conn, UploadRecord record, Node node)
        {
            var normalizedPath = PathEx.NormalizePathWithoutTrailingSlash(record.Path);
            // The case expression gives a row's full path: schedule_path alone when relative_path
            // is empty or null, otherwise schedule_path, separator and relative_path. Node parents
            // are stored as JSON, and node.ContentProperties must not be null since its Version is
            // read.
            var result = conn.Execute(
                @"update backup
                                         set status = ?, status_changed = ?, error_code = ?, retry_reason = ?,
                                             node_id = ?, version = ?, node_parents = ?, content_version = ?, cloud_name = ?
                                         where schedule_id = ? and ? = (case when (relative_path = '' or relative_path is null) then schedule_path else schedule_path || ? || relative_path end)",
                record.Status,
                record.StatusChanged,
                record.ErrorCode,
                record.RetryReason,
                node.NodeId,
                node.Version,
                JsonConvert.SerializeObject(node.Parents),
                node.ContentProperties.Version,
                node.Name,
                record.ScheduleId,
                normalizedPath,
                PathEx.DirectorySeparatorString);
            // Events follow only when a backup row changed.
            if (result > 0)
            {
                RaiseUpdateChangeEventsForRecordByPath(conn, record, normalizedPath);
            }
        }

        /// <summary>
        /// Updates the automatic save record.
        /// </summary>
        /// <param name="conn">The database connection.</param>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        private int UpdateAutoSaveRecord(SQLiteConnection conn, UploadRecord record)
        {
            var normalizedPath = PathEx.NormalizePathWithoutTrailingSlash(record.Path);
            // Copies status, time, error code and retry reason from the upload record onto the
            // backup row with the same full path, using the same case expression, and returns the
            // rows changed.
            var result = conn.Execute(
                @"update backup
                                         set status = ?, status_changed = ?, error_code = ?, retry_reason = ?
                                         where schedule_id = ? and ? = (case when (relative_path = '' or relative_path is null) then schedule_path else schedule_path || ? || relative_path end)",
                record.Status,
                record.StatusChanged,
                record.ErrorCode,
                record.RetryReason,
                record.ScheduleId,
                normalizedPath,
                PathEx.DirectorySeparatorString
                );

            if (result > 0)
            {
                RaiseUpdateChangeEventsForRecordByPath(conn, record, normalizedPath);
            }

            return result;
        }

        private void RaiseUpdateChangeEventsForRecordByPath(SQLiteConnection conn, UploadRecord record, string path)
        {
            // Rereads the changed rows so the events carry their stored values.
            var autoSaveRecords = conn.Query<AutoSaveRecord>(
                @"select * from backup
                                                  where schedule_id = ? and ? = (case when (relative_path = '' or relative_path is null) then schedule_path else schedule_path || ? || relative_path end)",
                record.ScheduleId,
                path,
                PathEx.DirectorySeparatorString);
            if (autoSaveRecords.Any())
            {
                // content filtered records are published as deleted
                if(record.RetryReason == RetryReason.ContentTypeFiltered)
                {
                    _backupEventService.Publish(autoSaveRecords.ToDeleteEvent());
                }
                else
                {
                    _backupEventService.Publish(autoSaveRecords.ToCommitEvent());
                }
            }
        }

        /// <summary>
        /// Maps the local schedules table as it stood before version 15 moved it out: the id and
        /// paused columns from version 8 and created_date from version 13. Only the migration reads
        /// it.
        /// </summary>
        [Table("schedules")]
        private sealed class LegacyScheduleRecord
        {
            [Column("created_date")]
            public DateTimeOffset CreatedDate { get; set; }

            [PrimaryKey]
            [Column("id")]
            public string ScheduleId { get; set; }

            /// <summary>
            /// The two Indexed attributes share one name with orders 1 and 2, describing a single
            /// unique index over local_path and drive_identifier.
            /// </summary>
            [Indexed(Name = "UIX_schedule_record", Order = 1, Unique = true)]
            [Column("local_path")]
            public string LocalPath { get; set; }

            [Column("destination_node_id")]
            public string DestinationNodeId { get; set; }

            [Column("interval")]
            public string Interval { get; set; }

            [Column("last_scan_time")]
            public DateTimeOffset LastScanTime { get; set; }

            [Column("content_filter")]
            public ContentFilter ContentFilter { get; set; }

            [Column("error_code")]
            public ScheduleError ErrorCode { get; set; }

            [Column("paused")]
            public bool IsPaused { get; set; }

            [Column("dedupe_photos_videos")]
            public DeduplicateOptions DeduplicateOptions { get; set; }

            [Column("drive_identifier")]
            [Indexed(Name = "UIX_schedule_record", Order = 2, Unique = true)]
            public string DriveIdentifier { get; set; }

            /// <summary>
            /// Equality and hashing use ScheduleId alone, so two records with the same id compare
            /// equal whatever their other fields.
            /// </summary>
            public override bool Equals([CanBeNull] object obj)
            {
                var other = obj as LegacyScheduleRecord;
                return other != null && ScheduleId == other.ScheduleId;
            }

            public override int GetHashCode()
            {
                return -757807383 + EqualityComparer<string>.Default.GetHashCode(ScheduleId);
            }

            public override string ToString()
            {
                return $"BackupRecord: path={LocalPath} | destination={DestinationNodeId} | error={ErrorCode}";
            }
        }
    }
}
