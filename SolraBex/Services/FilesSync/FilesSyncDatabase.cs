/*
 * Keeps the local sync state in a SQLite file: one files row per synced file or folder, the cloud
 * nodes with their parent links, excluded folders and a few key-value settings. Writers such as
 * SaveFile, SetProcessing, UpdateStatus and DeleteFile change rows first. Only after a write
 * succeeds do they raise StatusChanged, ParentPathChanged or ExcludedFolderChanged and publish a
 * SyncStatusEvent on the transfer bus. Cold boot and refresh attach the cloud database under the
 * alias clouddb, so one connection can join it with this one (syncdb) and seed download rows.
 * Folder reported statuses are rolled up from their children by the bulk update methods. Retry
 * times for waiting and completing rows come from three backoff strategies read from app settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using SQLite;
using SQLite3 = SQLite.SQLite3;
using System.Reactive;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Provides access to files sync database
    /// </summary>
    public class FilesSyncDatabase : BaseDatabase, IFilesSyncDatabase
    {
        /// <summary>
        /// Used only when no database path is given. The constructor passes it through
        /// GetCustomerDatabaseFileName, so each customer gets a separate file under
        /// DatabaseStoragePath.
        /// </summary>
        public const string DatabaseName = "sync.db";

        /// <summary>
        /// GetReuploadRemaining counts re-upload rows whose status value is below this one as still
        /// outstanding.
        /// </summary>
        public static readonly TransferStatus FinalizedTransferStatusStartValue = TransferStatus.Completed;
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppSettings _appSettings;

        /// <summary>
        /// The transfer event service to publish the sync status events to.
        /// </summary>
        private readonly ITransferEventService _transferEventService;

        /// <summary>
        /// The event service to publish events from the database.
        /// </summary>
        private readonly IEventService _eventService;

        /// <summary>
        /// SaveFile and UpdateLocalPath call Set on this for each stored record that has a local
        /// path. A false return makes them throw UnauthorizedAccessException, even though the row
        /// has already been written by then.
        /// </summary>
        private readonly IFilesSyncMetadata _syncMetadata;
        /// <summary>
        /// UpdateStatus uses this one for the next_retry of rows set to Waiting. Retry counts
        /// passed to GetBackOff come from the retries column.
        /// </summary>
        private readonly ExponentialBackoffStrategy _errorBackoffStrategy;
        /// <summary>
        /// UpdateStatus uses this one for rows set to Completing with any retry reason other than
        /// PendingNodeCompleting.
        /// </summary>
        private readonly ExponentialBackoffStrategy _waitForResumeCompletionBackoffStrategy;
        /// <summary>
        /// UpdateStatus uses this one for rows set to Completing with retry reason
        /// PendingNodeCompleting.
        /// </summary>
        private readonly ExponentialBackoffStrategy _pendingNodeNeedsCompletionBackoffStrategy;

        /// <summary>
        /// These three subjects back the public observables. They are plain Rx subjects, so a
        /// subscriber only sees notifications raised after it subscribes, with no replay.
        /// </summary>
        private readonly Subject<Unit> _excludedFolderChangedSubject;
        private readonly Subject<StatusChanged> _statusChangedSubject;
        private readonly Subject<string> _parentPathChangedSubject;

        /// <summary>
        /// Gives exactly one row of counts and byte sums per status group over all non-root rows.
        /// Processing and Completing rows count as in progress, and Ignored rows count as
        /// suspended. The column aliases are the TransferStatsValue property names, so
        /// Query&lt;TransferStatsValue&gt; maps each sum onto its property.
        /// </summary>
        private static readonly string GlobalStatsQuery = @"
            select sum(case when f.status = " + (int)TransferStatus.Processing + " or f.status = " + (int)TransferStatus.Completing + " then 1 else 0 end) as " + nameof(TransferStatsValue.InProgressCount) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Processing + " or f.status = " + (int)TransferStatus.Completing + " then f.size else 0 end) as " + nameof(TransferStatsValue.InProgressBytes) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Waiting + " then 1 else 0 end) as " + nameof(TransferStatsValue.QueuedCount) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Waiting + " then f.size else 0 end) as " + nameof(TransferStatsValue.QueuedBytes) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Errored + " then 1 else 0 end) as " + nameof(TransferStatsValue.FailedCount) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Errored + " then f.size else 0 end) as " + nameof(TransferStatsValue.FailedBytes) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Completed + " then 1 else 0 end) as " + nameof(TransferStatsValue.CompletedCount) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Completed + " then f.size else 0 end) as " + nameof(TransferStatsValue.CompletedBytes) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Ignored + " then 1 else 0 end) as " + nameof(TransferStatsValue.SuspendedCount) + ",\n                   sum(case when f.status = " + (int)TransferStatus.Ignored + " then f.size else 0 end) as " + nameof(TransferStatsValue.SuspendedBytes) + " from " + FilesSyncRecord.Files + " f where f.root <> 1";

        /// <summary>
        /// Checks every dependency, then builds the backoff strategies and picks the database file.
        /// It creates the folder for that file, opens it through Init, and only then creates the
        /// notification subjects.
        /// </summary>
        public FilesSyncDatabase([NotNull] ICustomerInfo customerInfo,
                                 [NotNull] ICustomerSettings customerSettings,
                                 [NotNull] IAppInfo appInfo,
                                 [NotNull] IAppSettings appSettings,
                                 [NotNull] IFilesSyncMetadata syncMetadata,
                                 [NotNull] ITransferEventService transferEventService,
                                 [NotNull] IEventService eventService,
                                 string databasePath = null)
        {
            // Every check runs before any field is assigned, so a null argument leaves no
            // half-built instance.
            if (customerInfo == null) throw new ArgumentNullException(nameof(customerInfo), "[NullGuard] customerInfo is null.");
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings), "[NullGuard] customerSettings is null.");
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo), "[NullGuard] appInfo is null.");
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            if (syncMetadata == null) throw new ArgumentNullException(nameof(syncMetadata), "[NullGuard] syncMetadata is null.");
            if (transferEventService == null) throw new ArgumentNullException(nameof(transferEventService), "[NullGuard] transferEventService is null.");
            if (eventService == null) throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");

            _customerSettings = customerSettings;
            _appSettings = appSettings;
            _transferEventService = transferEventService;
            _eventService = eventService;
            _syncMetadata = syncMetadata;
            // The strategy receives delegates, not copied numbers. Each bound is therefore read
            // from _appSettings when the strategy calls the delegate, and changed settings apply
            // to later retries without rebuilding this object.
            _errorBackoffStrategy = new ExponentialBackoffStrategy(
                () => _appSettings.SyncEngineOperationMinRetriesBeforeBackOff,
                () => _appSettings.SyncEngineOperationBackOffFactor,
                () => TimeSpan.FromSeconds(_appSettings.SyncEngineOperationMinBackOffInSeconds),
                () => TimeSpan.FromSeconds(_appSettings.SyncEngineOperationMaxBackOffInSeconds));

            _waitForResumeCompletionBackoffStrategy = new ExponentialBackoffStrategy(
                () => _appSettings.ResumableCompletionMinRetriesBeforeBackOff,
                () => _appSettings.ResumableCompletionBackOffFactor,
                () => TimeSpan.FromSeconds(_appSettings.ResumableCompletionSyncMinBackOffInSeconds),
                () => TimeSpan.FromSeconds(_appSettings.ResumableCompletionSyncMaxBackOffInSeconds));

            _pendingNodeNeedsCompletionBackoffStrategy = new ExponentialBackoffStrategy(
                () => _appSettings.PendingNodeNeedsCompletionMinRetriesBeforeBackoff,
                () => _appSettings.PendingNodeNeedsCompletionBackoffFactor,
                () => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMinBackoffInSeconds), 
                () => TimeSpan.FromSeconds(_appSettings.PendingNodeNeedsCompletionMaxBackoffInSeconds));

            // A null, empty or whitespace-only path falls back to the per-customer file name
            // combined with the app's database storage folder.
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customerInfo.GetCustomerDatabaseFileName(DatabaseName));
            }

            // The in-memory sentinel has no folder on disk. For any real path the parent folder is
            // created, and DirectoryInfo.Create does nothing when the folder already exists.
            if (databasePath != InMemoryDatabase)
            {
                Directory.GetParent(databasePath).Create();
            }

            // ReadWrite together with Create lets the first run make a new, empty file that
            // migration version 0 then fills.
            const SQLiteOpenFlags connFlags =
                SQLiteOpenFlags.ReadWrite |
                SQLiteOpenFlags.Create;

            Init(databasePath, appInfo, connFlags);

            // Created after Init returns, so the notify helpers must not run before construction
            // has finished.
            _excludedFolderChangedSubject = new Subject<Unit>();
            _statusChangedSubject = new Subject<StatusChanged>();
            _parentPathChangedSubject = new Subject<string>();
        }

        /// <summary>
        /// Stored as a setting. The default DateTimeOffset stands for "never", so reading it gives
        /// null. Assigning null stores that default, which reads back as null again.
        /// </summary>
        public DateTimeOffset? LastRemainingFilesReported
        {
            get
            {
                DateTimeOffset lastReport = GetSetting<DateTimeOffset>(default(DateTimeOffset), nameof(LastRemainingFilesReported));
                if (lastReport == default(DateTimeOffset))
                {
                    return null;
                }

                return lastReport;
            }
            set
            {
                SaveSetting(value.GetValueOrDefault(), nameof(LastRemainingFilesReported));
            }
        }

        /// <summary>
        /// Must equal the number returned by the last migration step (16 to 17). A new step needs
        /// this raised along with it.
        /// </summary>
        protected override int LatestDatabaseVersion => 17;

        /// <summary>
        /// Each case hands migrate one step, whose return value is the schema version the step
        /// leaves behind. Version 0 builds every table from the current model mappings and jumps
        /// straight to LatestDatabaseVersion. The numbered cases after it only upgrade files made
        /// by older schemas.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, [NotNull] Action<Func<SQLiteConnection, int>> migrate)
        {
            switch (fromVersion)
            {
                case 0:
                    // A fresh file gets every table from the current mapped classes, so none of
                    // the later alter steps are needed for it.
                    migrate(conn =>
                    {
                        conn.CreateTable<FilesSyncRecord>();
                        conn.CreateTable<Node>();
                        conn.CreateTable<NodeParentRecord>();
                        conn.CreateTable<SettingRecord>();
                        conn.CreateTable<ExcludedFolderRecord>();
                        return LatestDatabaseVersion;
                    });
                    break;

                case 1:
                    migrate(conn =>
                    {
                        // Version 1 to 2 only adds an index on target_type, used by the many
                        // queries that filter files from folders.
                        conn.Execute("create index IX_target_type on files(target_type)");
                        return 2;
                    });
                    break;

                case 2:
                    migrate(conn =>
                    {
                        // Adds changed and seeds it from added, so existing rows get a sensible
                        // value. The stored transfer_type numbers 1 to 4 are then rewritten to the
                        // Download, Upload, NonBlocking and Delete members of SyncTransferType.
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column changed bigint");
                        conn.Execute("update " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " set changed = added");
                        conn.Execute($"update {conn.GetMapping(typeof(FilesSyncRecord)).TableName} set transfer_type = {(int)SyncTransferType.Download} where transfer_type = 1");
                        conn.Execute($"update {conn.GetMapping(typeof(FilesSyncRecord)).TableName} set transfer_type = {(int)SyncTransferType.Upload} where transfer_type = 2");
                        conn.Execute($"update {conn.GetMapping(typeof(FilesSyncRecord)).TableName} set transfer_type = {(int)SyncTransferType.NonBlocking} where transfer_type = 3");
                        conn.Execute($"update {conn.GetMapping(typeof(FilesSyncRecord)).TableName} set transfer_type = {(int)SyncTransferType.Delete} where transfer_type = 4");
                        // Nodes gain purge_reason. Older rows keep NULL there.
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column purge_reason varchar");
                        return 3;
                    });
                    break;

                case 3:
                    migrate(conn =>
                    {
                        // next_retry is what BuildWhereClause compares with retriableBefore and
                        // what UpdateStatus fills from the backoff strategies.
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column next_retry bigint");
                        return 4;
                    });
                    break;

                case 4:
                    migrate(conn =>
                    {
                        // Adds local path columns beside the old path columns, plus
                        // protectedFolder on nodes and reason on excluded folders. Old indexes are
                        // dropped, then the new columns are seeded by copying path and parent_path
                        // and by setting the two flags to 0.
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column local_path varchar");
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column local_parent_path varchar");
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column display_path varchar");
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column protectedFolder integer");
                        conn.Execute("alter table " + conn.GetMapping(typeof(ExcludedFolderRecord)).TableName + " add column reason integer");

                        conn.Execute("drop index if exists excluded_folders_path");
                        conn.Execute("drop index if exists path");

                        conn.Execute("update " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " set local_path = path, local_parent_path = parent_path");
                        conn.Execute("update " + conn.GetMapping(typeof(Node)).TableName + " set protectedFolder = 0");
                        conn.Execute("update " + conn.GetMapping(typeof(ExcludedFolderRecord)).TableName + " set reason = 0");
                        return 5;
                    });
                    break;

                case 5:
                    migrate(conn =>
                    {
                        // Rows with no node id whose local_path occurs more than once are removed
                        // before the asset's cleanup statements run. Only then are the unique
                        // indexes on node_id and local_path created, because SQLite refuses to
                        // create a unique index over existing duplicates.
                        conn.Execute("delete from files where node_id is null and local_path in (select local_path from files where local_path is not null group by local_path having count(*) > 1)");
                        // The root row's path is escaped and pasted into every cleanup statement
                        // in place of the ::SYNC_ROOT_PATH:: placeholder, since the asset is plain
                        // SQL text and is not run with bound parameters.
                        string rootPath = conn.ExecuteScalar<string>("select local_path from files where root = 1");
                        string[] cleanupSqlStatements =
                            Assets.cleanup_filerecord_dupes.Split(
                                new[] { ';' },
                                StringSplitOptions.RemoveEmptyEntries
                            );

                        rootPath = BaseDatabase.EscapeString(rootPath);
                        foreach (var sql in cleanupSqlStatements)
                        {
                            conn.Execute(sql.Replace("::SYNC_ROOT_PATH::", rootPath));
                        }

                        conn.Execute("drop index if exists files_node_id");
                        conn.Execute("drop index if exists IX_node_id");
                        conn.Execute("create unique index if not exists IX_node_id on files(node_id)");

                        conn.Execute("drop index if exists files_local_path");
                        conn.Execute("drop index if exists IX_file_path");
                        conn.Execute("create unique index if not exists IX_file_path on files(local_path)");

                        // Retries are cleared for every row. Ignored rows return to Waiting,
                        // marked cloud Synced when they have a node id and Unsynced when they do
                        // not, so the engine looks at them again.
                        conn.Execute("update files set retries = 0, next_retry = null");
                        conn.Execute("update files set status = ?, cloud_status = ? where node_id is not null and status = ?", SyncStatus.Waiting, CloudStatus.Synced, SyncStatus.Ignored);
                        conn.Execute("update files set status = ?, cloud_status = ? where node_id is null and status = ?", SyncStatus.Waiting, CloudStatus.Unsynced, SyncStatus.Ignored);
                        return 6;
                    });
                    break;

                case 6:
                    migrate(conn =>
                    {
                        // Clears crc on every row and returns all Errored rows to Waiting with no
                        // error code and cleared retries. It then adds uuid with a unique index.
                        // SQLite allows many NULLs in a unique index, so rows without a uuid do
                        // not clash. InternalSaveFile fills the uuid in later.
                        conn.Execute("update files set crc = null");
                        conn.Execute("drop index if exists files_path");

                        conn.Execute("update files set status = ?, status_changed = ?, error_code = null, retries = 0, next_retry = null where status = ?", SyncStatus.Waiting, DateTimeOffset.Now, SyncStatus.Errored);

                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column uuid varchar");
                        conn.Execute("create unique index if not exists IX_uuid on files(uuid)");
                        return 7;
                    });
                    break;

                case 7:
                    migrate(conn =>
                    {
                        // Index over nodes(id, name, status) for lookups that filter nodes by
                        // these columns.
                        conn.Execute("create index if not exists ix_node_by_name_and_parent on nodes(id, name, status)");
                        return 8;
                    });
                    break;

                case 8:
                    migrate(conn =>
                    {
                        // completion_started and retry_reason are added with NULL for existing
                        // rows. UpdateStatus reads retry_reason when it decides the retry timer.
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column completion_started bigint");
                        conn.Execute("alter table " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + " add column retry_reason integer");
                        return 9;
                    });
                    break;

                //
                // Removes records whose paths contain ':' when a record with the same path using '_' exists.
                //
                case 9:
                    // For each row f whose local_path contains ':', this deletes the other row fi
                    // whose local_path equals f's path with every ':' replaced by '_'. For
                    // example, with rows "x:y" and "x_y", the row "x_y" is the one removed and
                    // "x:y" stays.
                    migrate(conn =>
                    {
                        conn.Execute("delete from " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + @" where id in
                            (select fi.id
                            from " + conn.GetMapping(typeof(FilesSyncRecord)).TableName + @" f
                                inner join files fi on fi.local_path = REPLACE(f.local_path, ':', '_')
                            where f.local_path like '%:%')
                            ");
                        return 10;
                    });
                    break;

                case 10:
                    migrate(conn =>
                    {
                        // Added for tracking how long the sync takes
                        conn.Execute("alter table files add column local_id_created bigint");
                        // Rows that already have a local id get the migration time as their local
                        // id creation time. Rows without one keep NULL.
                        conn.Execute("update files set local_id_created = ? where local_id is not null", DateTimeOffset.Now);
                        return 11;
                    });
                    break;

                case 11:
                    migrate(conn =>
                    {
                        // Remove double-directory-separators for parent paths
                        string sep = PathEx.DirectorySeparatorString;
                        string doubleSeparator = sep + sep;
                        // Appends one separator to every excluded path, then collapses doubled
                        // separators. With '/' as the separator, "/a" becomes "/a/" and "/a/"
                        // becomes "/a//" and then "/a/". Both end with a single trailing
                        // separator, which is the form IsFolderExcluded looks up.
                        conn.Execute("update excluded_folders set path = replace(path || ?, ?, ?)", sep, doubleSeparator, sep);
                        return 12;
                    });
                    break;

                case 12:
                    migrate(conn =>
                    {
                        // Add column to keep track of when the current retry attempt was first encountered by this upload or download
                        conn.Execute("alter table files add column retry_timer_start bigint");
                        // retry_timer_start marks when the current retry reason began.
                        // UpdateStatus sets it or clears it.
                        return 13;
                    });
                    break;
                
                case 13:
                    migrate(conn =>
                    {
                        // Seeds ExcludedFoldersLastModified with the upgrade time.
                        // InnerExcludeCloudFoldersInRoot only picks cloud folders created after
                        // this setting, so existing cloud folders are not suddenly excluded on
                        // upgrade.
                        conn.Execute("insert into settings values ('ExcludedFoldersLastModified', '" + typeof(DateTimeOffset).FullName + "', '" + DateTimeOffset.UtcNow.ToString() + "')");
                        return 14;
                    });
                    break;

                case 14:
                    migrate(conn =>
                    {
                        // A row with neither a node id nor a local path cannot be matched to
                        // either side, so it is dropped.
                        conn.Execute("delete from files where node_id is null AND local_path is null");
                        return 15;
                    });
                    break;
                
                case 15:
                    migrate(conn =>
                    {
                        // Two nullable text columns are added to nodes. Existing nodes keep NULL
                        // until they are saved again.
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column childAssetTypeInfo varchar");
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column assetType varchar");
                        return 16;
                    });
                    break;

                case 16:
                    migrate(conn =>
                    {
                        // The hidden flag on nodes starts as NULL for existing rows.
                        conn.Execute("alter table " + conn.GetMapping(typeof(Node)).TableName + " add column hidden integer");
                        return 17;
                    });
                    break;
            }
        }

        /// <summary>
        /// After the migrations, each mapped table's columns are checked against its class, so a
        /// step that forgot a column shows up here and not in a later query.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<ExcludedFolderRecord>(conn);
            EnsureColumnsMatch<FilesSyncRecord>(conn);
            EnsureColumnsMatch<Node>(conn);
            EnsureColumnsMatch<NodeParentRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        /// <summary>
        /// Stored as TimeSpan text. An empty or unparseable value reads as null. Assigning null
        /// stores an empty string, because a Nullable with no value formats as "", and that reads
        /// back as null.
        /// </summary>
        [CanBeNull]
        public TimeSpan? FoldersColdBootTime
        {
            get
            {
                string ts = GetSetting<string>("", nameof(FoldersColdBootTime));
                if (string.IsNullOrEmpty(ts))
                {
                    return null;
                }

                if (TimeSpan.TryParse(ts, out var t))
                {
                    return t;
                }

                return null;
            }
            set => SaveSetting(value.ToString(), nameof(FoldersColdBootTime));
        }

        /// <summary>
        /// Same storage as FoldersColdBootTime. Its HasValue also serves as the "a files cold boot
        /// has run" flag for ColdBootFilesTable and ExcludeCloudFoldersInRoot.
        /// </summary>
        [CanBeNull]
        public TimeSpan? SyncColdBootTime
        {
            get
            {
                string ts = GetSetting<string>("", nameof(SyncColdBootTime));
                if (string.IsNullOrEmpty(ts))
                {
                    return null;
                }

                if (TimeSpan.TryParse(ts, out var t))
                {
                    return t;
                }

                return null;
            }
            set => SaveSetting(value.ToString(), nameof(SyncColdBootTime));
        }

        /// <summary>
        /// The cut-off for automatic exclusion of new cloud folders. When it is unset, the query
        /// uses DateTimeOffset.MinValue, so every qualifying folder counts as new.
        /// </summary>
        [CanBeNull]
        public DateTimeOffset? ExcludedFoldersLastModified
        {
            get
            {
                DateTimeOffset lastUpdated = GetSetting<DateTimeOffset>(default(DateTimeOffset), nameof(ExcludedFoldersLastModified));
                if (lastUpdated == default(DateTimeOffset))
                {
                    return null;
                }

                return lastUpdated;
            }
            set => SaveSetting(value.GetValueOrDefault(), nameof(ExcludedFoldersLastModified));
        }

        /// <summary>
        /// Carries no data. Subscribers re-read the exclusion list after it fires.
        /// </summary>
        private void NotifyExcludedFolderChanged()
        {
            _excludedFolderChangedSubject.OnNext(Unit.Default);
        }

        /// <summary>
        /// Lets listeners refresh everything under a folder path. A null path is passed through as
        /// it is.
        /// </summary>
        private void NotifyParentPathChanged([CanBeNull] string parentPath)
        {
            _parentPathChangedSubject.OnNext(parentPath);
        }

        /// <summary>
        /// Records without a local path, such as downloads not yet placed, raise no status
        /// notification.
        /// </summary>
        private void NotifyStatusChanged([CanBeNull] string localPath, SyncStatus status, bool isDirectory)
        {
            if (string.IsNullOrWhiteSpace(localPath))
            {
                return;
            }
            _statusChangedSubject.OnNext(new StatusChanged(localPath, status, isDirectory));
        }

        /// <summary>
        /// With the cloud database attached, this first excludes new cloud root folders. It then
        /// drops exclusions whose cloud folder is gone, trashed or purged, and seeds download rows.
        /// The elapsed time is stored only on the first cold boot, so SyncColdBootTime keeps that
        /// first duration and afterwards tells other methods that a cold boot has happened.
        /// Statistics are refreshed and FileColdBootCompletedEvent is published last.
        /// </summary>
        public void ColdBootFilesTable(ICloudDriveDatabase cloudDb)
        {
            if (cloudDb == null) throw new ArgumentNullException("cloudDb", "[NullGuard] cloudDb is null.");

            // Read before Attach, so a run that fails before the setting is saved still counts as
            // the first one next time.
            bool firstColdBoot = !SyncColdBootTime.HasValue;
            const string cloudAlias = "clouddb";
            const string syncAlias = "syncdb";
            TimeSpan coldBootTime = Attach((BaseDatabase)cloudDb, this, cloudAlias, syncAlias, delegate(SQLiteConnection conn)
            {
                Stopwatch sw = Stopwatch.StartNew();

                // Runs with the default reason None, unlike the later refresh runs, which mark
                // such folders NewCloudFolder.
                InnerExcludeCloudFoldersInRoot(conn, cloudAlias, syncAlias);
                RemovePurgedExcludedCloudFolders(conn, cloudAlias, syncAlias);
                PopulateNewDownloadsInSyncFilesTable(conn);

                sw.Stop();
                return sw.Elapsed;

            });

            if (firstColdBoot)
            {
                SyncColdBootTime = coldBootTime;
            }

            Analyze();
            _eventService.Publish(new FileColdBootCompletedEvent());
        }

        /// <summary>
        /// Returns the cloud database's copy of every node that has a files row and whose version
        /// or content_version differs from this database's copy. Nodes missing from either side are
        /// skipped by the inner joins. When checkForNewFolders is set, new root folders are
        /// excluded and stale exclusions removed first. Download rows are seeded after the query,
        /// and the query result is already materialized by then.
        /// </summary>
        public List<Node> GetModifiedNodesAndPopulateNewDownloads(ICloudDriveDatabase cloudDb, bool checkForNewFolders)
        {
            if (cloudDb == null) throw new ArgumentNullException("cloudDb", "[NullGuard] cloudDb is null.");

            const string cloudAlias = "clouddb";
            const string syncAlias = "syncdb";
            List<Node> list = Attach((BaseDatabase)cloudDb, this, cloudAlias, syncAlias, delegate(SQLiteConnection conn)
            {
                if (checkForNewFolders)
                {
                    InnerExcludeCloudFoldersInRoot(conn, cloudAlias, syncAlias, ExcludedFolderReason.NewCloudFolder);
                    RemovePurgedExcludedCloudFolders(conn, cloudAlias, syncAlias);
                }

                // Three joins are needed: files links a row to its node id, and the two nodes
                // tables give the cloud version and the locally stored version of the same node.
                string text = "select cloudNode.*\nfrom " + syncAlias + ".files f\n    inner join " + cloudAlias + ".nodes cloudNode on f.node_id = cloudNode.id\n    inner join " + syncAlias + ".nodes localNode on cloudNode.id = localNode.id\nwhere\n    cloudNode.version != localNode.version\n    or cloudNode.content_version != localNode.content_version;";
                List<Node> result = conn.Query<Node>(text).ToList();
                PopulateNewDownloadsInSyncFilesTable(conn);
                return result;
            });

            Analyze();
            return list ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::GetModifiedNodesAndPopulateNewDownloads(Amazon.CloudDrive.Database.ICloudDriveDatabase,System.Boolean)' is null.");
        }

        /// <summary>
        /// Runs the statements of the cloud_drive_scanner_cold_boot asset with its separator
        /// placeholder replaced, then fixes up every row still at CloudStatus None. Such rows get
        /// ColdBoot and have the sync root, normalized without a trailing slash, glued in front of
        /// local_parent_path by plain concatenation, with no separator added.
        /// </summary>
        private void PopulateNewDownloadsInSyncFilesTable(SQLiteConnection conn)
        {
            Transaction(conn, delegate (SQLiteConnection c)
            {
                // The asset is split on ';' and empty pieces are dropped, so each statement is run
                // by itself.
                var filesRootSql = Assets.cloud_drive_scanner_cold_boot.Replace("_:/:_", PathEx.DirectorySeparatorString);
                var fileRootSqlStatements = filesRootSql.Split(
                    new[] { ';' },
                    StringSplitOptions.RemoveEmptyEntries
                );
                
                foreach (string t in fileRootSqlStatements)
                {
                    conn.Execute(t);
                }

                // Update the local_parent_path and cloud_status of downloads
                var normalizedRootParent = PathEx.NormalizePathWithoutTrailingSlash(_customerSettings.SyncPath);
                conn.Execute("update files set cloud_status = ?, local_parent_path = ? || local_parent_path where cloud_status = ?", CloudStatus.ColdBoot, normalizedRootParent, CloudStatus.None);

                return true;

            });
        }

        /// <summary>
        /// Does nothing when the customer has not chosen to exclude new cloud folders. Before the
        /// first cold boot, every new root folder not yet excluded qualifies, with reason None.
        /// Afterwards, only folders that also have no files row qualify, and they are marked
        /// NewCloudFolder.
        /// </summary>
        public void ExcludeCloudFoldersInRoot(ICloudDriveDatabase cloudDb)
        {
            if (cloudDb == null) throw new ArgumentNullException("cloudDb", "[NullGuard] cloudDb is null.");

            if (!_customerSettings.ExcludeNewCloudFolders)
            {
                return;
            }

            const string cloudAlias = "clouddb";
            const string syncAlias = "syncdb";
            Attach((BaseDatabase)cloudDb, this, cloudAlias, syncAlias, delegate(SQLiteConnection conn)
            {
                if (!SyncColdBootTime.HasValue)
                {
                    InnerExcludeCloudFoldersInRootBeforeColdBoot(conn, cloudAlias, syncAlias);
                }
                else
                {
                    InnerExcludeCloudFoldersInRoot(conn, cloudAlias, syncAlias, ExcludedFolderReason.NewCloudFolder);
                }

                return true;
            });
        }

        /// <summary>
        /// Picks exclusions whose cloud node is missing, PURGED or TRASH and removes them through
        /// DeleteRecord. That also deletes files rows under each excluded path and raises the
        /// exclusion and parent path notifications.
        /// </summary>
        private void RemovePurgedExcludedCloudFolders(SQLiteConnection conn, string cloudAlias, string syncAlias)
        {
            string query = "select e.*\nfrom " + syncAlias + ".excluded_folders e\n    left outer join " + cloudAlias + ".nodes n on e.node_id = n.id\nwhere\n    n.id is null or\n    n.status = ? or\n    n.status = ?";
            List<ExcludedFolderRecord> records = conn.Query<ExcludedFolderRecord>(query, "PURGED", "TRASH");
            if (records.Count > 0)
            {
                DeleteRecord(records);
            }
        }

        /// <summary>
        /// Folders directly under a root node that are AVAILABLE, created after the cut-off and not
        /// yet excluded. Whether a files row exists is not checked here.
        /// </summary>
        private void InnerExcludeCloudFoldersInRootBeforeColdBoot(SQLiteConnection conn, string cloudAlias, string syncAlias, ExcludedFolderReason reason = ExcludedFolderReason.None)
        {
            string query = "select n.*\nfrom " + cloudAlias + ".nodes n\n    inner join " + cloudAlias + ".node_parents np on n.id = np.node_id\n    inner join " + cloudAlias + ".nodes parent on np.node_parent_id = parent.id and parent.isRoot\n    left outer join " + syncAlias + ".excluded_folders e on e.node_id = n.id\nwhere\n    e.node_id is null and\n    n.kind = ? and\n    n.status = ? and\n    n.createdDate > ?";
            InnerExcludeCloudFoldersInRoot(conn, query, reason);
        }

        /// <summary>
        /// Like the before-cold-boot query, with one more condition: a folder that already has a
        /// files row is already being synced and is left alone.
        /// </summary>
        private void InnerExcludeCloudFoldersInRoot(SQLiteConnection conn, string cloudAlias, string syncAlias, ExcludedFolderReason reason = ExcludedFolderReason.None)
        {
            string query = "select n.*\nfrom " + cloudAlias + ".nodes n\n    inner join " + cloudAlias + ".node_parents np on n.id = np.node_id\n    inner join " + cloudAlias + ".nodes parent on np.node_parent_id = parent.id and parent.isRoot\n    left outer join " + syncAlias + ".files f on f.node_id = n.id\n    left outer join " + syncAlias + ".excluded_folders e on e.node_id = n.id\nwhere\n    f.id is null and\n    e.node_id is null and\n    n.kind = ? and\n    n.status = ? and\n    n.createdDate > ?";
            InnerExcludeCloudFoldersInRoot(conn, query, reason);
        }

        /// <summary>
        /// Checks the setting again because the cold boot and refresh paths call the alias overload
        /// directly, without ExcludeCloudFoldersInRoot's check. Each new node becomes an exclusion
        /// whose path is the sync root joined with the node's local name, ending in a separator.
        /// This is the form IsFolderExcluded compares. Inserts are not announced through
        /// ExcludedFolderChanged.
        /// </summary>
        private void InnerExcludeCloudFoldersInRoot(SQLiteConnection conn, string query, ExcludedFolderReason reason = ExcludedFolderReason.None)
        {
            if (!_customerSettings.ExcludeNewCloudFolders)
            {
                return;
            }

            string rootPath = PathEx.NormalizePathWithTrailingSlash(_customerSettings.SyncPath);
            // The three values bind in query order: kind FOLDER, status AVAILABLE, and createdDate
            // later than this cut-off.
            DateTimeOffset momentInTime = ExcludedFoldersLastModified ?? DateTimeOffset.MinValue.ToUniversalTime();

            List<Node> newCloudNodes = conn.Query<Node>(query, "FOLDER", "AVAILABLE", momentInTime);
            IEnumerable<ExcludedFolderRecord> rootNodes = from x in newCloudNodes select new ExcludedFolderRecord
            {
                Name = x.Name,
                NodeId = x.NodeId,
                Path = PathEx.NormalizePathWithTrailingSlash(Path.Combine(rootPath, PathEx.GetLocalName(x.Name))),
                Reason = reason
            };
            // InsertAll is called with runInTransaction false, so the rows join whatever the
            // attached connection is already doing.
            conn.InsertAll(rootNodes, false);
        }

        public IObservable<Unit> ExcludedFolderChanged => _excludedFolderChangedSubject;

        public IObservable<StatusChanged> StatusChanged => _statusChangedSubject;

        public IObservable<string> ParentPathChanged => _parentPathChangedSubject;

        public IReadOnlyCollection<ExcludedFolderRecord> ListExcludedFolders()
        {
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Query<ExcludedFolderRecord>("select * from \"excluded_folders\"");
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Services.FilesSync.Model.ExcludedFolderRecord> Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::ListExcludedFolders()' is null.");
        }

        /// <summary>
        /// Exact match on the trailing-separator form only. A subfolder of an excluded folder does
        /// not match here; PathHasExcludedChildren does the prefix test.
        /// </summary>
        public bool IsFolderExcluded(string folderPath)
        {
            if (folderPath == null) throw new ArgumentNullException("folderPath", "[NullGuard] folderPath is null.");

            string path = PathEx.NormalizePathWithTrailingSlash(folderPath);
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<ExcludedFolderRecord>().Where((ExcludedFolderRecord x) => x.Path == path).Any();
            });
        }

        /// <summary>
        /// Same normalized exact match as IsFolderExcluded, returning the row itself or null.
        /// </summary>
        [CanBeNull]
        public ExcludedFolderRecord GetExcludedFolderByPath(string folderPath)
        {
            if (folderPath == null) throw new ArgumentNullException("folderPath", "[NullGuard] folderPath is null.");

            string path = PathEx.NormalizePathWithTrailingSlash(folderPath);
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<ExcludedFolderRecord>().Where((ExcludedFolderRecord x) => x.Path == path).FirstOrDefault();
            });
        }

        [CanBeNull]
        public ExcludedFolderRecord GetExcludedFolderByNodeId(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            return Read(conn => conn.Table<ExcludedFolderRecord>().Where(x => x.NodeId == nodeId).FirstOrDefault());
        }

        /// <summary>
        /// Prefix match on the trailing-separator form. With '/', "/a" matches exclusions "/a/" and
        /// "/a/b/" but not "/ab/". The folder's own exclusion also counts.
        /// </summary>
        public bool PathHasExcludedChildren(string folderPath)
        {
            if (folderPath == null) throw new ArgumentNullException("folderPath", "[NullGuard] folderPath is null.");

            return Read(delegate (SQLiteConnection conn)
            {
                int num = conn.ExecuteScalar<int>("select count() from excluded_folders where path like ? || '%'", PathEx.NormalizePathWithTrailingSlash(folderPath));
                return num > 0;
            });
        }

        /// <summary>
        /// Goes through the batch overload so a single delete gets the same file cleanup and
        /// notifications.
        /// </summary>
        public bool DeleteRecord(ExcludedFolderRecord excludedFolder)
        {
            if (excludedFolder == null) throw new ArgumentNullException("excludedFolder", "[NullGuard] excludedFolder is null.");

            return DeleteRecord(new[] { excludedFolder });
        }

        /// <summary>
        /// The input is copied to a list once, because it is walked up to three times. All
        /// exclusion rows are deleted first, each of which must remove exactly one row, and only
        /// then the files rows under each path. The &amp;&amp; stops at the first failure.
        /// Notifications are raised only when everything succeeded. An empty input counts as
        /// success and still raises ExcludedFolderChanged.
        /// </summary>
        public bool DeleteRecord(IEnumerable<ExcludedFolderRecord> excludedFolders)
        {
            if (excludedFolders == null) throw new ArgumentNullException("excludedFolders", "[NullGuard] excludedFolders is null.");

            List<ExcludedFolderRecord> excludedFolderList = excludedFolders.ToList();

            bool result = TransactionWrite(delegate (SQLiteConnection conn)
            {
                bool result2 = true;
                foreach (ExcludedFolderRecord current in excludedFolderList)
                {
                    result2 = (result2 && conn.Delete(current) == 1);
                }

                if (result2)
                {
                    foreach (ExcludedFolderRecord current2 in excludedFolderList)
                    {
                        // Uses the default deleteChildren, so both the folder's own row and every
                        // row under it are removed. The stored trailing separator is stripped
                        // inside the helper.
                        result2 = (result2 && InternalDeleteFileRecordsByPath(conn, current2.Path));
                    }
                }

                return result2;
            });
            if (result)
            {
                NotifyExcludedFolderChanged();

                foreach (var excludedFolder in excludedFolderList)
                {
                    NotifyParentPathChanged(excludedFolder.Path);    
                }
            }

            return result;
        }

        /// <summary>
        /// InsertOrReplace reporting one row counts as success. Only ExcludedFolderChanged is
        /// raised, with no parent path change.
        /// </summary>
        public bool SaveRecord(ExcludedFolderRecord excludedFolder)
        {
            if (excludedFolder == null) throw new ArgumentNullException("excludedFolder", "[NullGuard] excludedFolder is null.");

            bool result = Write(conn => conn.InsertOrReplace(excludedFolder)) == 1;
            if (result)
            {
                NotifyExcludedFolderChanged();
            }

            return result;
        }

        /// <summary>
        /// Succeeds only when every InsertOrReplace reported one row. An empty list gives 0 == 0,
        /// so it still succeeds and notifies.
        /// </summary>
        public bool InsertExcludedFolderRecords(List<ExcludedFolderRecord> excludedFolderRecords)
        {
            if (excludedFolderRecords == null) throw new ArgumentNullException("excludedFolderRecords", "[NullGuard] excludedFolderRecords is null.");

            bool result = TransactionWrite(delegate (SQLiteConnection conn)
            {
                var insertedCount = 0;
                excludedFolderRecords.ForEach(
                    delegate(ExcludedFolderRecord record) { insertedCount += conn.InsertOrReplace(record); });
                return insertedCount == excludedFolderRecords.Count;
            });
            if (result)
            {
                NotifyExcludedFolderChanged();
            }

            return result;
        }

        /// <summary>
        /// Looks the path up without a trailing separator, the form in which local_path rows are
        /// compared throughout this class.
        /// </summary>
        public SyncStatus GetReportedStatus(string path)
        {
            if (path == null) throw new ArgumentNullException("path", "[NullGuard] path is null.");

            path = PathEx.NormalizePathWithoutTrailingSlash(path);
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.ExecuteScalar<SyncStatus>("select reported_status from " + FilesSyncRecord.Files + " where local_path = ?", path);
            });
        }

        /// <summary>
        /// The ids are escaped and inlined into an IN list, while the status is bound. An empty
        /// array builds "in ('')", which only matches a row whose node id is the empty string.
        /// </summary>
        public bool AnyRecordsHaveStatusByNodeIds(SyncStatus status, params string[] nodeIds)
        {
            if (nodeIds == null) throw new ArgumentNullException("nodeIds", "[NullGuard] nodeIds is null.");

            string query = "select count(*) from " + FilesSyncRecord.Files + " where status = ? and node_id in ('" + string.Join("','", nodeIds.Select(id => BaseDatabase.EscapeString(id))) + "')";
            return Read(delegate (SQLiteConnection conn)
            {
                int count = conn.ExecuteScalar<int>(query, status);
                return count > 0;
            });
        }

        /// <summary>
        /// Returns the first row flagged IsRoot, or null before any root row exists.
        /// </summary>
        [CanBeNull]
        public FilesSyncRecord GetSyncRootFileRecord()
        {
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<FilesSyncRecord>().Where((FilesSyncRecord x) => x.IsRoot).FirstOrDefault();
            });
        }

        [CanBeNull]
        public string GetNodeIdByLocalPath(string path)
        {
            if (path == null) throw new ArgumentNullException("path", "[NullGuard] path is null.");

            path = PathEx.NormalizePathWithoutTrailingSlash(path);
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.ExecuteScalar<string>("select node_id from files where local_path = ? limit 1", path);
            });
        }

        /// <summary>
        /// Local paths are compared without a trailing separator, so callers may pass either form.
        /// </summary>
        [CanBeNull]
        public FilesSyncRecord GetFileByLocalPath(string path)
        {
            if (path == null) throw new ArgumentNullException("path", "[NullGuard] path is null.");

            path = PathEx.NormalizePathWithoutTrailingSlash(path);
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<FilesSyncRecord>().Where((FilesSyncRecord x) => x.LocalPath == path).FirstOrDefault();
            });
        }

        [CanBeNull]
        public FilesSyncRecord GetFileByNodeId(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<FilesSyncRecord>().Where((FilesSyncRecord x) => x.NodeId == nodeId).FirstOrDefault();
            });
        }

        [CanBeNull]
        public FilesSyncRecord GetFileByUuid(string uuid)
        {
            if (uuid == null) throw new ArgumentNullException("uuid", "[NullGuard] uuid is null.");

            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<FilesSyncRecord>().Where((FilesSyncRecord x) => x.Uuid == uuid).FirstOrDefault();
            });
        }

        /// <summary>
        /// Tells whether the caller's copy still equals the stored row, so work based on an
        /// outdated copy can be refused.
        /// </summary>
        public bool IsLatestFileRecord(FilesSyncRecord record)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            return Read(delegate (SQLiteConnection conn)
            {
                return FilesSyncDatabase.IsLatestFileRecord(conn, record);
            });
        }

        /// <summary>
        /// Id 0 means the record was never stored, so it counts as latest. Otherwise the stored row
        /// is compared with the record type's == operator, and a mismatch is logged with both
        /// versions. InternalDeleteFile relies on this to skip deletes based on an outdated copy
        /// unless forced.
        /// </summary>
        private static bool IsLatestFileRecord(SQLiteConnection conn, FilesSyncRecord record)
        {
            if (record.Id == 0L)
            {
                return true;
            }

            FilesSyncRecord filesRecord = conn.Table<FilesSyncRecord>().Where((FilesSyncRecord x) => x.Id == record.Id).FirstOrDefault();
            bool result = record == filesRecord;
            if (!result)
            {
                App.Logger.Warning("file record was found to not be the latest, {0} != {1}", record, filesRecord);
            }

            return result;
        }

        /// <summary>
        /// Counts direct children only: rows whose parent path equals the folder path without a
        /// trailing separator.
        /// </summary>
        public int GetFilesCountByParentPath(string parentPath)
        {
            if (parentPath == null) throw new ArgumentNullException("parentPath", "[NullGuard] parentPath is null.");

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);
            return Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<FilesSyncRecord>().Where((FilesSyncRecord x) => x.LocalParentPath == parentPath).Count();
            });
        }

        /// <summary>
        /// Direct children that have a local path. With excludePending set, only rows whose status
        /// value is at or above Synced are kept.
        /// </summary>
        public List<FilesSyncRecord> GetAllByParentPath(string parentPath, bool excludePending)
        {
            if (parentPath == null) throw new ArgumentNullException("parentPath", "[NullGuard] parentPath is null.");

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);
            return Read(delegate(SQLiteConnection conn)
            {
                var query = conn.Table<FilesSyncRecord>().Where(x => x.LocalPath != null)
                    .Where(x => x.LocalParentPath == parentPath);

                if (excludePending)
                {
                    query = query.Where(x => x.Status >= SyncStatus.Synced);
                }

                return query.ToList();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord> Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::GetAllByParentPath(System.String,System.Boolean)' is null.");
        }

        /// <summary>
        /// Searches the whole subtree. A row's parent path either equals the folder path or starts
        /// with the folder path plus a separator. With '/', folder "/a" covers parents "/a" and
        /// "/a/b" but not "/ab". A row counts as unsynced when it has a node id with cloud_status
        /// bit 1 set, or has no node id at all.
        /// </summary>
        public bool HasUnsyncedChildren(string parentPath)
        {
            if (parentPath == null) throw new ArgumentNullException("parentPath", "[NullGuard] parentPath is null.");

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);
            var unsyncedChildrenQuery =
                "select f.* from files f " +
                "where (f.local_parent_path = ? or f.local_parent_path like ? || '%') " +
                    "and f.local_path is not null " +
                    "and (((f.cloud_status & 1) = 1 and f.node_id is not null) " +    // unsynced record
                        "or f.node_id is null) " +                                   // unconfirmed upload record
                    "limit 1";
            return Read(conn => conn.Query<FilesSyncRecord>(unsyncedChildrenQuery, parentPath, PathEx.NormalizePathWithTrailingSlash(parentPath), CloudStatus.Unsynced, CloudStatus.Unsynced).Any());
        }

        /// <summary>
        /// Direct children only. A child counts as synced when its status value is at or above
        /// Synced and LastSynced has been set.
        /// </summary>
        public bool HasSyncedChildren(string parentPath)
        {
            if (parentPath == null) throw new ArgumentNullException("parentPath", "[NullGuard] parentPath is null.");

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);
            return Read(conn => conn.Table<FilesSyncRecord>().Where(x => x.LocalParentPath == parentPath && x.Status >= SyncStatus.Synced && x.LastSynced != null).Any());
        }

        /// <summary>
        /// Direct children only, with status exactly Ignored.
        /// </summary>
        public bool HasIgnoredChildren(string parentPath)
        {
            if (parentPath == null) throw new ArgumentNullException("parentPath", "[NullGuard] parentPath is null.");

            parentPath = PathEx.NormalizePathWithoutTrailingSlash(parentPath);
            return Read(conn => conn.Table<FilesSyncRecord>().Where(x => x.LocalParentPath == parentPath && x.Status == SyncStatus.Ignored).Any());
        }

        /// <summary>
        /// Finds folders whose reported status should change. The first half counts, per folder and
        /// status, descendant files that are neither Synced nor Ignored and whose status differs
        /// from the folder's reported one. The second half gives one row with status Synced for
        /// each folder with no such files that is not already reported Synced. The C# part drops
        /// status 0, groups by folder, and keeps the record FolderStatusRecord.Comparer ranks
        /// highest.
        /// </summary>
        public IReadOnlyCollection<FolderStatusRecord> ComputeBubbledStatus()
        {
            string query =
                $"select folder.local_path as folder_path, count(*) as file_count, file.status as status\n                    " +
                    $"from {FilesSyncRecord.Files} folder\n                    " +
                    $"inner join (select local_path, local_parent_path, status " +
                                "from " + FilesSyncRecord.Files + " " +
                                "where target_type = ? " +
                                "AND status <> ? " +   // synced
                                "AND status <> ?) " +  // ignored
                             "file \n                        " +
                        $"on file.local_parent_path like folder.local_path || '%' AND folder.reported_status <> file.status\n                    " +
                    $"where folder.target_type = ?\n                    " +
                            "group by folder.local_path, file.status\n" +
                        "union\n" +
                            "select folder.local_path as folder_path, count(*) as file_count, ? as status\n" +
                                "from " + FilesSyncRecord.Files + " folder\n" +
                                "where not exists (select file.id from " + FilesSyncRecord.Files + " file where file.target_type = ? AND file.status <> ? AND file.status <> ? AND file.local_parent_path like folder.local_path || '%')\n" +
                                    "AND folder.target_type = ? AND folder.reported_status <> ?\n" +
                                "group by folder.local_path";
            // Arguments follow the placeholders in order. First the inner file filter (File,
            // Synced, Ignored) and the folder type. Then the Synced status selected in the union.
            // Then the not-exists filter (File, Synced, Ignored), and finally the folder type with
            // the Synced reported status.
            var records = Read(conn => conn.Query<FolderStatusRecord>(query, TargetType.File, SyncStatus.Synced, SyncStatus.Ignored, TargetType.Folder, SyncStatus.Synced, TargetType.File, SyncStatus.Synced, SyncStatus.Ignored, TargetType.Folder, SyncStatus.Synced));

            var groupedRecords = from record in records
                where record.Status != 0
                group record by record.FolderPath
                into g
                select g.OrderByDescending(p => p, FolderStatusRecord.Comparer).First();
            return new ReadOnlyCollection<FolderStatusRecord>(groupedRecords.ToList()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Services.FilesSync.Model.FolderStatusRecord> Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::ComputeBubbledStatus()' is null.");
        }

        /// <summary>
        /// Recomputes reported_status for every folder under the root in one write. A temporary
        /// table first records each folder's depth. Folders are then updated from the deepest level
        /// upward, so each folder's rollup reads child folders that were just updated. Level 0, the
        /// root, is left to UpdateRootFolderStatus. FolderStatusBulkUpdateEvent is published only
        /// when the write succeeds.
        /// </summary>
        public void UpdateFolderStatuses()
        {
            bool success = TransactionWrite(conn =>
                                            {
                                                Stopwatch sw = Stopwatch.StartNew();

                                                //drop any prior temp table
                                                conn.Execute("drop table if exists folder_level_tbl;");

                                                //create a temporary table to assign heirarchy member a level (or the distance from root node)
                                                conn.Execute("create temporary table if not exists folder_level_tbl (id INTEGER, path VARCHAR, level INTEGER);");
                                                // The recursive query starts at the root folder with
                                                // level 0 and adds each folder row whose parent path
                                                // equals a found folder's path, one level deeper.
                                                // Folders reported Ignored are not followed, so they
                                                // and everything below them get no level and are not
                                                // updated.
                                                string generateFolderLevelsQuery =
                                                $"insert or ignore into folder_level_tbl (id, path, level) \n                                            " +
                                                    $"with recursive folder_level(id, path, level) as\n" +
                                                    $"                                              (select id,\n" +
                                                    $"                                                      local_path,\n" +
                                                    $"                                                      0 as level\n" +
                                                    $"                                                 from {FilesSyncRecord.Files}\n" +
                                                    $"                                                 where root = 1 and target_type = {(int)TargetType.Folder}\n" +
                                                    $"                                               union all\n" +
                                                    $"                                               select folder.id,\n" +
                                                    $"                                                      local_path,\n" +
                                                    $"                                                      folder_level.level + 1\n" +
                                                    $"                                                 from {FilesSyncRecord.Files} folder\n" +
                                                    $"                                                 inner join folder_level on folder.local_parent_path = folder_level.path \n" +
                                                    $"                                                 where folder.local_path IS NOT NULL and folder.target_type = ? and folder.reported_status != ?)\n" +
                                                    $"                                            select id, path, level from folder_level;";
                                                // Binds the folder target type and the Ignored
                                                // status used in the recursive step.
                                                conn.Execute(generateFolderLevelsQuery, TargetType.Folder, SyncStatus.Ignored);

                                                //create an index on the temp table to enhance lookup performance
                                                conn.Execute("create index if not exists IX_depth on folder_level_tbl(level);");

                                                //find maximum depth or max levels in heirarchy
                                                string getMaxLevelQuery = "select max(level) from folder_level_tbl;";
                                                // Each child contributes its reported_status if it
                                                // is a folder, or its status if it is a file.
                                                // Statuses at or below Completing map to Processing,
                                                // Errored stays Errored, Ignored stays Ignored, and
                                                // any other status maps to nothing. The smallest
                                                // mapped value wins. If none maps, ifnull gives
                                                // Synced, so a folder with only synced children
                                                // becomes Synced.
                                                int maxLevel = conn.ExecuteScalar<int>(getMaxLevelQuery);

                                                //update each folder in each level
                                                string updateFolderStatus =
                                                    $"update {FilesSyncRecord.Files}\n                        set reported_status = " +
                                                    $"(select ifnull(min(case when aggregate_status <= {(int)SyncStatus.Completing} then {(int)SyncStatus.Processing}\n" +
                                                    $"                                                    when aggregate_status = {(int)SyncStatus.Errored} then {(int)SyncStatus.Errored}\n" +
                                                    $"                                                    when aggregate_status = {(int)SyncStatus.Ignored} then {(int)SyncStatus.Ignored} end), {(int)SyncStatus.Synced})\n\t\t\t\t\t                            " +
                                                    $"from\n\t\t\t\t\t\t                            " +
                                                    $"(select distinct (case when f.target_type = {(int)TargetType.Folder} then reported_status WHEN f.target_type = {(int)TargetType.File} then status end) as aggregate_status\n\t\t\t\t\t\t                            " +
                                                    $"from {FilesSyncRecord.Files} f\n\t\t\t\t\t\t                            " +
                                                    $"where f.local_parent_path = {FilesSyncRecord.Files}.local_path)" +
                                                    ")\n" +
                                                    $"        where {FilesSyncRecord.Files}.local_path IN (select path from folder_level_tbl where level = ?);";

                                                // Walks from maxLevel down to 1. With maxLevel 3 the
                                                // levels run 3, 2, 1. A tree with only the root
                                                // (maxLevel 0) runs no update.
                                                for (int level = maxLevel; level > 0; level--)
                                                {
                                                    conn.Execute(updateFolderStatus, level);
                                                }

                                                App.Logger.Debug($"UpdateFolderStatus: Time taken to update folder status for entire sync folder is {sw.ElapsedMilliseconds} millis.");
                                                return true;
                                            });

            if (success)
            {
                _eventService.Publish(new FolderStatusBulkUpdateEvent());
            }
        }

        /// <summary>
        /// Called inside SetProcessing's transaction. It gathers every folder from the record's
        /// parent up to, but not including, the sync root, and marks them Processing unless their
        /// status is Ignored. With root "/s" and parent "/s/a/b", the folders are "/s/a/b" and
        /// "/s/a". The walk also stops when no parent can be derived, so a path outside the root
        /// cannot loop forever.
        /// </summary>
        private void UpdateParentFolderHeirarchyReportedStatusToProcessing(FilesSyncRecord record, SQLiteConnection conn)
        {
            if (record.LocalParentPath == null)
            {
                return;
            }

            List<string> heirarchyList = new List<string>();
            string root = PathEx.NormalizePathWithoutTrailingSlash(_customerSettings.SyncPath);
            string parent = PathEx.NormalizePathWithoutTrailingSlash(record.LocalParentPath);

            while (parent != root)
            {
                heirarchyList.Add(BaseDatabase.EscapeString(parent));
                var parentPathLong = PathEx.GetParentPathLong(parent);
                if (parentPathLong == null) break;
                parent = PathEx.NormalizePathWithoutTrailingSlash(parentPathLong);
            }

            //No parent folders to update to processing
            if (heirarchyList.Count == 0)
            {
                return;
            }

            // The escaped paths are inlined into an IN list, and the statuses are bound.
            string updateReportedStatusToProcessingQuery = "update " + FilesSyncRecord.Files + " set reported_status = ? where status != ? and local_path in ('" + string.Join("','", heirarchyList) + "');";
            conn.Execute(updateReportedStatusToProcessingQuery, SyncStatus.Processing, SyncStatus.Ignored);
        }

        /// <summary>
        /// Sets the root's reported status from the distinct statuses of all non-root rows. Any
        /// status at or below Completing gives Processing, otherwise Errored gives Errored, and
        /// anything else (Synced or Ignored alone) gives Synced. The root row is then read again so
        /// the notification carries the stored value. The method returns true whenever it returns.
        /// </summary>
        public bool UpdateRootFolderStatus()
        {
            string reportStatusCaseQuery =
                $"select ifnull(min(case when status <= {(int) SyncStatus.Completing} then {(int) SyncStatus.Processing}\n                                                           " +
                $"when status = {(int) SyncStatus.Errored} then {(int) SyncStatus.Errored} end), {(int) SyncStatus.Synced}) \n                                    from (select distinct status from {FilesSyncRecord.Files} where root <> 1)";
            string updateQuery = "update " + FilesSyncRecord.Files + " set reported_status = (" + reportStatusCaseQuery + ") where root = 1";
            Write(conn => conn.Execute(updateQuery));

            _eventService.Publish(new RootFolderStatusEvent());

            var syncRootFolderRecord = GetSyncRootFileRecord();
            if (syncRootFolderRecord != null)
            {
                NotifyStatusChanged(syncRootFolderRecord.LocalPath, syncRootFolderRecord.ReportedStatus,
                    syncRootFolderRecord.TargetType == TargetType.Folder);
            }

            return true;
        }

        /// <summary>
        /// Sets each folder's reported status to the smallest status among rows whose parent path
        /// starts with the folder's path, or Synced when there are none. The folder row is matched
        /// by node_id, and a NULL node id never equals itself, so folders without a node id become
        /// Synced. This raises no events.
        /// </summary>
        public bool BulkUpdateFolderReportedStatus()
        {
            string query = $"update {FilesSyncRecord.Files}\nset reported_status = ifnull(\n    (select min(file.status) as status\n    from {FilesSyncRecord.Files} folder\n        inner join {FilesSyncRecord.Files} file on file.local_parent_path like folder.local_path || '%'\n    where folder.node_id = {FilesSyncRecord.Files}.node_id\n    group by folder.local_path), {(int) SyncStatus.Synced})\n\twhere target_type={(int) TargetType.Folder};";
            Write(conn => conn.Execute(query));

            return true;
        }

        /// <summary>
        /// An unsaved record (Id 0) is refused without touching the database. After a successful
        /// delete, the in-memory copy is marked Synced with LastSynced set to now, so listeners
        /// treat the path as settled. ParentPathChanged is raised only when children were removed
        /// too.
        /// </summary>
        public bool DeleteFile(FilesSyncRecord record, bool deleteChildren = true, bool forceDelete = false)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            if (record.Id == 0L)
            {
                return false;
            }

            bool result = TransactionWrite(delegate (SQLiteConnection conn)
            {
                return InternalDeleteFile(conn, record, deleteChildren, forceDelete);
            });
            if (result)
            {
                if (deleteChildren)
                {
                    NotifyParentPathChanged(record.LocalPath);
                }

                record.Status = SyncStatus.Synced;
                record.CloudStatus = CloudStatus.Synced;
                record.LastSynced = DateTimeOffset.Now;

                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return result;
        }

        /// <summary>
        /// Refuses an outdated copy unless forced. It then removes rows by local path (and
        /// children), then the node and its descendants by node id, and finally the row by id,
        /// checking that it is gone. A failed path delete makes the node delete short-circuit, but
        /// the delete by id still runs whenever the id is set.
        /// </summary>
        private bool InternalDeleteFile(SQLiteConnection conn, FilesSyncRecord record, bool deleteChildren, bool forceDelete)
        {
            if (!forceDelete && !FilesSyncDatabase.IsLatestFileRecord(conn, record))
            {
                return false;
            }

            bool overallResult = true;
            if (string.IsNullOrWhiteSpace(record.LocalPath) == false)
            {
                overallResult = InternalDeleteFileRecordsByPath(conn, record.LocalPath, deleteChildren);
            }

            if (string.IsNullOrWhiteSpace(record.NodeId) == false)
            {
                overallResult = overallResult && InternalDeleteNodeByNodeId(conn, record.NodeId, deleteChildren);
            }

            if (record.Id > 0)
            {
                conn.Delete(record);
                overallResult = overallResult && conn.ExecuteScalar<int>("select count(*) from " + FilesSyncRecord.Files + " where id = ?", record.Id) == 0;
            }

            return overallResult;
        }

        /// <summary>
        /// Each delete is followed by a count, and success means nothing is left. With "/a/b", rows
        /// whose parent is "/a/b" or starts with "/a/b/" go first, and only when none remain is the
        /// row "/a/b" itself removed.
        /// </summary>
        private static bool InternalDeleteFileRecordsByPath(SQLiteConnection conn, string path, bool deleteChildren = true)
        {
            bool overallResult = true;
            path = PathEx.NormalizePathWithoutTrailingSlash(path);
            string query;
            string query2;
            if (deleteChildren)
            {
                query = "delete from " + FilesSyncRecord.Files + " where local_parent_path = ? or local_parent_path like ? || '%'";
                conn.Execute(query, path, PathEx.NormalizePathWithTrailingSlash(path));
                query2 = "select count(*) from " + FilesSyncRecord.Files + " where local_parent_path = ? or local_parent_path like ? || '%'";
                int count = conn.ExecuteScalar<int>(query2, path, PathEx.NormalizePathWithTrailingSlash(path));
                overallResult = (count == 0);
            }

            if (overallResult)
            {
                query = "delete from " + FilesSyncRecord.Files + " where local_path = ?";
                conn.Execute(query, path);
                query2 = "select count(*) from " + FilesSyncRecord.Files + " where local_path = ?";
                int count = conn.ExecuteScalar<int>(query2, path);
                overallResult = count == 0;
            }

            return overallResult;
        }

        /// <summary>
        /// Processing is refused here because SetProcessing also marks the parent folders. After
        /// the write, listeners are notified and the sync metadata is set. A metadata failure
        /// throws, but the row stays saved.
        /// </summary>
        public bool SaveFile(FilesSyncRecord record, Node lastSyncNode = null)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            Require.AreNotEqual(record.Status, SyncStatus.Processing, "Status", "Cannot save a record with the status of Processing, use SetProcessing() method.");

            bool result = TransactionWrite((SQLiteConnection conn) => InternalSaveFile(conn, record, lastSyncNode));
            if (result)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
                if (record.LocalPath != null && !_syncMetadata.Set(record))
                {
                    throw new UnauthorizedAccessException("Failed to set metadata for " + record.LocalPath);
                }
            }

            return result;
        }

        /// <summary>
        /// Gives a record without a uuid a fresh 32-hex-digit GUID, drawing again in the unlikely
        /// case it is already used, so the unique uuid index cannot reject it. Then the row is
        /// upserted, and UpdateStatus re-applies the record's status so retries, next retry and
        /// timer columns follow the status rules. Finally the optional node is saved. Each step
        /// runs only when the previous one succeeded.
        /// </summary>
        private bool InternalSaveFile(SQLiteConnection conn, FilesSyncRecord record, Node lastSyncNode = null)
        {
            var result = false;
            if (string.IsNullOrWhiteSpace(record.Uuid))
            {
                string uuid;
                bool fileWithUuidAlreadyExist;
                do
                {
                    uuid = Guid.NewGuid().ToString("N");
                    fileWithUuidAlreadyExist = conn.Table<FilesSyncRecord>()
                        .Where(x => x.Uuid == uuid).Any();
                } while (fileWithUuidAlreadyExist);

                record.Uuid = uuid;
            }

            result = UpdateOrInsertFileRecord(conn, record);
            result = result && UpdateStatus(record, record.Status, record.StatusChanged, record.ErrorCode,
                         record.RetryReason);

            if (lastSyncNode != null)
            {
                result = result && InternalSaveNode(conn, lastSyncNode);
            }

            return result;
        }
        
        /// <summary>
        /// Reads the non-root rows whose status has the Processing bit set, then sets rows whose
        /// status is exactly Processing back to Waiting. A notification and an event go out for
        /// every row read, and the number read is returned.
        /// </summary>
        public int ResetNonFinalizedToWaiting()
        {
            List<FilesSyncRecord> records = TransactionWrite(conn =>
            {
                var _records = conn.Table<FilesSyncRecord>()
                    .Where(x => (x.Status & SyncStatus.Processing) != SyncStatus.None && x.IsRoot == false)
                    .ToList();

                conn.Execute("update " + FilesSyncRecord.Files + " set status = ?, status_changed = ? where status = ? and root = 0", SyncStatus.Waiting, DateTimeOffset.Now, SyncStatus.Processing);
                
                return _records;
            });

            foreach (var record in records)
            {
                record.Status = SyncStatus.Waiting;
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus,
                    record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }
            return records.Count;
        }

        /// <summary>
        /// Returns Errored rows, optionally only those with the given error code, to Waiting. It
        /// clears retry_timer_start but keeps the error code and retries. The same condition drives
        /// both the select and the update, and the rows are read before the update so the returned
        /// list matches what changed.
        /// </summary>
        public int ResetErroredToWaiting(TransferError? errorCode = null)
        {
            List<FilesSyncRecord> records = TransactionWrite(conn =>
            {
                var query = conn.Table<FilesSyncRecord>().Where(x => x.Status == SyncStatus.Errored);
                var sql = "update files set status = ?, status_changed = ?, retry_timer_start = null where status = ?";
                var sqlArgs = new List<object>
                {
                    SyncStatus.Waiting,
                    DateTimeOffset.Now,
                    SyncStatus.Errored
                };

                if (errorCode != null)
                {
                    sql += " and error_code = ?";
                    sqlArgs.Add(errorCode);
                    query = query.Where(x => x.ErrorCode == errorCode);
                }

                var _records = query.ToList();
                conn.Execute(sql, sqlArgs.ToArray());
                return _records;
            });

            foreach (var record in records)
            {
                record.Status = SyncStatus.Waiting;
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus,
                    record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return records.Count;
        }

        /// <summary>
        /// The path is used exactly as given, without normalizing, so it must be in the stored
        /// form. Success means exactly one row changed.
        /// </summary>
        public bool ResetRetriesForPath(string path)
        {
            if (path == null) throw new ArgumentNullException("path", "[NullGuard] path is null.");

            return Write(delegate (SQLiteConnection conn)
            {
                return conn.Execute("update " + FilesSyncRecord.Files + " set retries = 0, next_retry = null where local_path = ?", path) == 1;
            });
        }

        /// <summary>
        /// Clears the retry count and next retry time for the row with this node id. Success means
        /// exactly one row changed.
        /// </summary>
        public bool ResetRetriesForNodeId(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            return Write(delegate (SQLiteConnection conn)
            {
                return conn.Execute("update " + FilesSyncRecord.Files + " set retries = 0, next_retry = null where node_id = ?", nodeId) == 1;
            });
        }

        /// <summary>
        /// Clears the local id, its creation time and the retry timer in the row only. The
        /// in-memory record keeps its old values.
        /// </summary>
        public bool ResetLocalId(FilesSyncRecord record)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            string query = "update files set local_id = null, local_id_created = null, retry_timer_start = null where id = ?";
            long id = record.Id;
            bool result = Write(delegate (SQLiteConnection conn)
                                {
                                    return conn.Execute(query, id) == 1;
                                });
            return result;
        }

        /// <summary>
        /// Writes a new 32-hex-digit local id with the current time. The caller's record receives
        /// them only when exactly one row changed.
        /// </summary>
        public bool GenerateLocalId(ref FilesSyncRecord record)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            string newLocalId = Guid.NewGuid().ToString("n");
            DateTimeOffset now = DateTimeOffset.Now;
            string query = "update files set local_id = ?, local_id_created = ? where id = ?";
            long id = record.Id;
            bool result = Write(delegate (SQLiteConnection conn)
                                {
                                    return conn.Execute(query, newLocalId, now, id) == 1;
                                });
            if (result)
            {
                record.LocalId = newLocalId;
                record.LocalIdCreated = now;
            }

            return result;
        }

        /// <summary>
        /// Meant for use after a unique constraint failure. It returns the rows that hold the same
        /// local_path or node_id as the record. The violated column is compared by reference with
        /// the mapping's own column objects. Any other column returns null.
        /// </summary>
        [CanBeNull]
        public IReadOnlyCollection<FilesSyncRecord> GetConflictingRecords(FilesSyncRecord record, TableMapping.Column constraintViolatedColumn)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");
            if (constraintViolatedColumn == null) throw new ArgumentNullException("constraintViolatedColumn", "[NullGuard] constraintViolatedColumn is null.");

            return Read(delegate (SQLiteConnection conn)
            {
                TableMapping mapping = conn.GetMapping(typeof(FilesSyncRecord));
                TableMapping.Column localPathColumn = mapping.FindColumnWithPropertyName("LocalPath");
                TableMapping.Column nodeIdColumn = mapping.FindColumnWithPropertyName("NodeId");
                string query = "select * from " + mapping.TableName + " where ";
                var queryArgs = new List<object>();
                if (constraintViolatedColumn == localPathColumn)
                {
                    query += "local_path = ?";
                    queryArgs.Add(record.LocalPath);
                }
                else if (constraintViolatedColumn == nodeIdColumn)
                {
                    query += "node_id = ?";
                    queryArgs.Add(record.NodeId);
                }
                else
                {
                    return null;
                }

                var conflictingRecords = conn.PreparedQuery<FilesSyncRecord>(query, queryArgs.ToArray());
                return conflictingRecords?.ToList();
            });
        }

        /// <summary>
        /// The root row is refused. A health metric records the time since the record last changed.
        /// Retries drop by one, floored at zero, so 3 becomes 2 and 0 stays 0. The in-memory status
        /// changes even when no row was updated, but notifications go out only on success.
        /// </summary>
        public bool SetWaiting(FilesSyncRecord record, DateTimeOffset statusChanged)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            Require.AreEqual(record.IsRoot, false, "record", "Cannot set the root node file record to processing");

            long syncStatusTime = Convert.ToInt64((DateTimeOffset.Now - record.Changed).TotalMilliseconds);
            App.AddHealthMetric("SyncStatus",
                new Dictionary<string, long>
                {
                    {
                        "Waiting", syncStatusTime
                    }
                },
                record.LocalPath);

            var query = "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ?, retries = max(retries - 1, 0) where id = ?";
            List<object> queryArgs = new List<object>
            {
                TransferStatus.Waiting,
                statusChanged,
                record.Id
            };
            bool result = Write(conn => conn.Execute(query, queryArgs.ToArray()) == 1);
            record.Status = SyncStatus.Waiting;
            record.StatusChanged = statusChanged;
            if (result)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return result;
        }

        /// <summary>
        /// The status change and the marking of every parent folder as Processing are done in one
        /// TransactionWrite call. The in-memory status changes only when the row was updated.
        /// </summary>
        public bool SetProcessing(FilesSyncRecord record, DateTimeOffset statusChanged)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            Require.AreEqual(record.IsRoot, false, "record", "Cannot set the root node file record to processing");

            long syncStatusTime = Convert.ToInt64((DateTimeOffset.Now - record.Changed).TotalMilliseconds);
            App.AddHealthMetric("SyncStatus",
                new Dictionary<string, long>
                {
                    {
                        "Processing", syncStatusTime
                    }
                },
                record.LocalPath);

            var query = "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ? where id = ?";
            List<object> queryArgs = new List<object>
            {
                TransferStatus.Processing,
                statusChanged,
                record.Id
            };
            bool result = TransactionWrite(delegate (SQLiteConnection conn)
                {
                    bool result2 = conn.Execute(query, queryArgs.ToArray()) == 1;
                    if (result2)
                    {
                        record.Status = SyncStatus.Processing;
                        record.StatusChanged = statusChanged;
                    }

                    if (result2)
                    {
                        UpdateParentFolderHeirarchyReportedStatusToProcessing(record, conn);
                    }

                    return result2;
                });

            if (result)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return result;
        }

        /// <summary>
        /// Allowed only while the record is Processing. It writes the record's current path, name
        /// and parent path, then notifies and sets the metadata for the new location. A metadata
        /// failure throws after the write.
        /// </summary>
        public bool UpdateLocalPath(FilesSyncRecord record)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            Require.AreEqual(record.Status, SyncStatus.Processing, "Status", "Cannot update status if not Processing in UpdateLocalPath() method, use SaveFile() method.");
            string path = record.LocalPath;
            string parentPath = record.LocalParentPath;
            string name = record.LocalName;
            bool result = Write(conn => conn.Execute("update files set local_path = ?, local_name = ?, local_parent_path = ? where id = ?", path, name, parentPath, record.Id)) == 1;
            if (result)
            {
                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
                if (record.LocalPath != null && !_syncMetadata.Set(record))
                {
                    throw new UnauthorizedAccessException("Failed to set metadata for " + record.LocalPath);
                }
            }

            return result;
        }

        /// <summary>
        /// The path gets a trailing separator. Rows whose local path starts with it, or whose
        /// parent path plus a separator starts with it, go back to Waiting if their status value is
        /// above Processing. With "/a/", the row "/a/x" matches, but the folder row "/a" itself
        /// does not. The notification is raised before the write, and the method returns true in
        /// every case.
        /// </summary>
        public bool SetFinalizedChildrenOfFolderPathToWaiting(string path)
        {
            if (path == null) throw new ArgumentNullException("path", "[NullGuard] path is null.");

            path = PathEx.NormalizePathWithTrailingSlash(path);
            NotifyParentPathChanged(path);
            Write(delegate(SQLiteConnection conn)
            {
                return conn.Execute(
                    "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ? where (local_path like ? || '%' OR local_parent_path || ? like ? || '%') AND status > ?",
                    SyncStatus.Waiting, DateTimeOffset.Now, path, PathEx.DirectorySeparatorString, path, SyncStatus.Processing);
            });

            return true;
        }

        /// <summary>
        /// For every row under the old path, replace() substitutes each occurrence of the old path
        /// in local_path and local_parent_path. Moving "/a/b" to "/c" turns row "/a/b/x" with
        /// parent "/a/b" into "/c/x" with parent "/c". The folder row "/a/b" itself is not matched.
        /// "or replace" lets a moved row take over a unique path already held by another row, which
        /// SQLite deletes.
        /// </summary>
        public bool UpdateSubFolderPathsForMovedParent(string oldPath, string newPath)
        {
            if (oldPath == null) throw new ArgumentNullException("oldPath", "[NullGuard] oldPath is null.");
            if (newPath == null) throw new ArgumentNullException("newPath", "[NullGuard] newPath is null.");

            oldPath = PathEx.NormalizePathWithoutTrailingSlash(oldPath);
            newPath = PathEx.NormalizePathWithoutTrailingSlash(newPath);
            NotifyParentPathChanged(oldPath);
            NotifyParentPathChanged(newPath);
            string query = "update or replace " + FilesSyncRecord.Files + " set local_path = replace(local_path, ?, ?), local_parent_path = replace(local_parent_path, ?, ?) where local_path like ?";
            return TransactionWrite(delegate (SQLiteConnection conn)
            {
                int iRows = conn.Execute(query, oldPath, newPath, oldPath, newPath, PathEx.NormalizePathWithTrailingSlash(oldPath) + "%");
                App.Logger.Debug("mass moved {0} records from {1} to {2} in the database", iRows, oldPath, newPath);
                return true;
            });
        }

        /// <summary>
        /// Processing is refused because SetProcessing handles parent folders. An Unknown transfer
        /// type is replaced by NonBlocking, and a root row is forced to Synced. Each remaining
        /// status builds its own update, described in its case. The in-memory record changes and
        /// notifications go out only when exactly one row was updated.
        /// </summary>
        public bool UpdateStatus(FilesSyncRecord record, SyncStatus status, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            Require.AreNotEqual(status, SyncStatus.Processing, "status", "Cannot update status to Processing in UpdateStatus() method, use SetProcessing() method.");
            if (record.TransferType == SyncTransferType.Unknown)
            {
                Assume.ShouldNotHappen("Cannot set the TransferType of the record to Unknown.");
                record.TransferType = SyncTransferType.NonBlocking;
            }

            if (record.IsRoot && status != SyncStatus.Synced)
            {
                Assume.ShouldNotHappen("Cannot update the status of the root node file record to anything other than synced");
                status = SyncStatus.Synced;
            }

            // Time since the record last changed. It is used for the error and status health
            // metrics below.
            var syncStatusTime = Convert.ToInt64((DateTimeOffset.Now - record.Changed).TotalMilliseconds);
            string query = "";
            List<object> queryArgs = new List<object>();
            int? newRetries = null;
            DateTimeOffset? nextRetry = null;
            DateTimeOffset? retryTimerStart = null;
            switch (status)
            {
                // With no error, retries reset to 0. Otherwise they become the stored value plus
                // one, read in a separate query. The delay then comes from one of three
                // strategies. Example: Waiting with an error and 2 stored retries gives 3, and
                // next_retry = now + _errorBackoffStrategy.GetBackOff(3). Completing with
                // PendingNodeCompleting uses the pending node strategy, and any other Completing
                // uses the resume completion strategy.
                case SyncStatus.Waiting:
                case SyncStatus.Completing:
                    query = "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ?, error_code = ?, retry_reason = ?, retries = ?, next_retry = ?";
                    newRetries = (errorCode == TransferError.None) ? 0 : Read((SQLiteConnection conn) => conn.ExecuteScalar<int>("select retries + 1 from " + FilesSyncRecord.Files + " where id = ?", record.Id));
                    var backoffStrategy = status == SyncStatus.Completing ? (retryReason == RetryReason.PendingNodeCompleting ? _pendingNodeNeedsCompletionBackoffStrategy : _waitForResumeCompletionBackoffStrategy) : _errorBackoffStrategy;
                    nextRetry = DateTimeOffset.Now + backoffStrategy.GetBackOff(newRetries.Value);
                    queryArgs.AddRange(new object[]
                    {
                            status,
                            statusChanged,
                            errorCode,
                            retryReason,
                            newRetries ?? record.Retries,
                            nextRetry
                        });
                    // A record outside the selection keeps NotSelected set in cloud_status.
                    if (record.CloudStatus.HasFlag(CloudStatus.NotSelected))
                    {
                        query += ", cloud_status = ?";
                        queryArgs.Add(CloudStatus.NotSelected | record.CloudStatus);
                    }

                    // The retry timer is cleared when the row goes back to Waiting for any reason
                    // except NoResumeState or ResumableCompleting. A new timer starts now when
                    // NoResumeState arrives with no timer running, or when the reason has just
                    // switched to ResumableCompleting or PendingNodeCompleting. In every other
                    // case the stored value stays.
                    if (status == SyncStatus.Waiting && retryReason != RetryReason.NoResumeState && retryReason != RetryReason.ResumableCompleting)
                    {
                        // Status becoming waiting again so reset retryTimerStart
                        query += ", retry_timer_start = null";
                    }
                    else if ((record.RetryTimerStart == null && retryReason == RetryReason.NoResumeState)
                        // Just transitioned to a retry reason and previously it was a different retry reason, so reset retryTimerStart
                        || (retryReason == RetryReason.ResumableCompleting && record.RetryReason != RetryReason.ResumableCompleting) 
                        || (retryReason == RetryReason.PendingNodeCompleting && record.RetryReason != RetryReason.PendingNodeCompleting))
                    {
                        retryTimerStart = DateTimeOffset.Now;
                        query += ", retry_timer_start = ?";
                        queryArgs.Add(retryTimerStart);
                    }
                    
                    break;

                case SyncStatus.Processing:
                    throw new NotSupportedException($"cannot set the status to {status}, use SetProcessing() instead.");

                // Errored keeps the retry count and next retry time but forces NonBlocking and
                // clears the retry timer.
                case SyncStatus.Errored:
                    query = "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ?, error_code = ?, transfer_type = ?, retry_timer_start = null";
                    queryArgs.AddRange(new object[]
                    {
                        status,
                        statusChanged,
                        errorCode,
                        SyncTransferType.NonBlocking
                    });
                    break;

                // Counts one successful sync for reliability, then clears the error, retries, next
                // retry, display path and timer, and marks the row cloud Synced.
                case SyncStatus.Synced:
                    App.AddHealthMetricWithPivot(HealthMetrics.Reliability.Sync, Pivots.Reliability.Success, 1,
                        $"{record} | Retries: {record.Retries}");
                    query = "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ?, error_code = ?, transfer_type = ?, cloud_status = ?, retries = 0, next_retry = null, display_path = null, retry_timer_start = null";
                    queryArgs.AddRange(new object[]
                    {
                    status,
                    statusChanged,
                    TransferError.None,
                    SyncTransferType.NonBlocking,
                    CloudStatus.Synced
                    });
                    break;

                // Ignored is only expected for paths outside the selection. It clears retries and
                // the timer and stores NotSelectedAndUnsynced.
                case SyncStatus.Ignored:
                    Assume.Assert(record.CloudStatus.HasFlag(CloudStatus.NotSelected), "Ignored records should belong to unselected path");
                    query = "update " + FilesSyncRecord.Files + " set status = ?, status_changed = ?, error_code = ?, transfer_type = ?, cloud_status = ?, retries = 0, next_retry = null, retry_timer_start = null";
                    queryArgs.AddRange(new object[]
                    {
                    status,
                    statusChanged,
                    errorCode,
                    SyncTransferType.NonBlocking,
                    CloudStatus.NotSelectedAndUnsynced
                    });
                    break;

                default:
                    throw new NotSupportedException($"cannot set the status to {status} in the database");
            }

            // Every case adds its column values first, so the row id binds last, matching the
            // final placeholder.
            query += " where id = ?";
            queryArgs.Add(record.Id);
            // Failures are counted under the error code's name with the elapsed time.
            if (errorCode != TransferError.None)
            {
                App.AddHealthMetric("SyncError",
                    new Dictionary<string, long>
                    {
                        {
                            errorCode.ToString(), syncStatusTime
                        }
                    },
                    record.LocalPath);
            }

            // Status value 0 reports no metric. A Waiting row that had retries before is also
            // counted as a file or folder retry, and the elapsed time is clamped at zero.
            if (status != 0)
            {
                if (status == SyncStatus.Waiting && record.Retries > 0)
                {
                    if (record.TargetType == TargetType.File)
                    {
                        App.AddHealthMetric(HealthMetrics.SyncEngine.FileRetrying, syncStatusTime, record.LocalPath);
                    }
                    else if (record.TargetType == TargetType.Folder)
                    {
                        App.AddHealthMetric(HealthMetrics.SyncEngine.FolderRetrying, syncStatusTime, record.LocalPath);
                    }
                }

                App.AddHealthMetric("SyncStatus", new Dictionary<string, long>
                {
                    {
                        status.ToString(), Math.Max(0, syncStatusTime)
                    }
                }, record.LocalPath);
            }

            bool result = Write(conn => conn.Execute(query, queryArgs.ToArray()) == 1);
            if (result)
            {
                record.Status = status;
                record.StatusChanged = statusChanged;
                record.ErrorCode = errorCode;
                // Retries and the next retry time are copied only for Waiting and Completing, the
                // two cases that computed them.
                if (newRetries != null)
                {
                    record.Retries = newRetries.Value;
                    record.NextRetry = nextRetry;
                }

                record.RetryTimerStart = retryTimerStart;

                NotifyStatusChanged(record.LocalPath, record.ReportedStatus, record.TargetType == TargetType.Folder);
                _transferEventService.Publish(record.ToEvent<SyncStatusEvent>());
            }

            return result;
        }

        /// <summary>
        /// Sets rows with the given node ids to Waiting with retry reason Reupdate and transfer
        /// type Upload. Ids go in batches of 1000, inlined and escaped, to stay under SQLite's
        /// limit on terms. 2500 ids run as 1000, 1000 and 500. Exactly 2000 ids end with one empty
        /// batch, whose "in ('')" matches only an empty node id. The total of changed rows is
        /// returned.
        /// </summary>
        public int SetReupdateNodesToWaiting(List<string> reupdateNodeIds)
        {
            if (reupdateNodeIds == null) throw new ArgumentNullException("reupdateNodeIds", "[NullGuard] reupdateNodeIds is null.");

            const int batchSize = 1000;
            int result = TransactionWrite(conn =>
            {
                int affected = 0;
                int skipCount = 0;
                IEnumerable<string> topIds;

                //batching the ids to avoid sqlite limitation for total number of IN parameter supported
                do
                {
                    topIds = reupdateNodeIds.Skip(skipCount).Take(batchSize);

                    string setReupdateNodesToWaitingQuery = "update " + FilesSyncRecord.Files + " set status = ?, retry_reason = ?, transfer_type = ? where node_id in ('" + string.Join("','", topIds.Select(id => BaseDatabase.EscapeString(id))) + "')";
                    affected += conn.Execute(setReupdateNodesToWaitingQuery, TransferStatus.Waiting, RetryReason.Reupdate, SyncTransferType.Upload);

                    skipCount += topIds.Count();
                } while (topIds.Count() >= batchSize);

                return affected;
            });
            return result;
        }

        /// <summary>
        /// Any changed row counts as success, and only then does the in-memory transfer type
        /// change.
        /// </summary>
        public bool UpdateTransferType(FilesSyncRecord record, SyncTransferType transferType)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");

            string query = "update " + FilesSyncRecord.Files + " set transfer_type = ? where id = ?";
            bool result = Write(conn => conn.Execute(query, transferType, record.Id)) > 0;
            if (result)
            {
                record.TransferType = transferType;
            }

            return result;
        }

        /// <summary>
        /// Copies the file system object's size and modified date into the row, and into the record
        /// once exactly one row changed.
        /// </summary>
        public bool UpdateFileSystemInfo(FilesSyncRecord record, LocalFileSystemObject fso)
        {
            if (record == null) throw new ArgumentNullException("record", "[NullGuard] record is null.");
            if (fso == null) throw new ArgumentNullException("fso", "[NullGuard] fso is null.");

            bool result = Write((SQLiteConnection conn) => conn.Execute("update " + FilesSyncRecord.Files + " set size = ?, modified_date = ? where id = ?", fso.Size, fso.ModifiedDate, record.Id) == 1);
            if (result)
            {
                record.Size = fso.Size;
                record.ModifiedDate = fso.ModifiedDate;
            }

            return result;
        }

        /// <summary>
        /// Builds one query from the filters and runs it with its parameters. The optional join
        /// keeps rows whose parent folder row is Synced, with trailing separators trimmed from the
        /// child's parent path before the comparison. Join parameters are added before the where
        /// clause parameters, matching placeholder order. orderBy is pasted after the alias, so
        /// "local_path asc" gives "order by f.local_path asc", and count adds a bound limit.
        /// </summary>
        public IReadOnlyCollection<FilesSyncRecord> GetAll(DateTimeOffset? retriableBefore = null, SyncStatus? filter = null, TargetType? targetType = null, SyncTransferType? transferType = null, int? count = null, string orderBy = "local_path asc", bool includeRoot = false, bool onlyChildrenOfSynced = false, bool includeRetriableErrors = false)
        {
            if (orderBy == null) throw new ArgumentNullException("orderBy", "[NullGuard] orderBy is null.");

            string tableAlias = "f";
            string text = "select " + tableAlias + ".* from " + FilesSyncRecord.Files + " " + tableAlias;
            string finalQuery = text;
            var queryParams = new List<object>();

            if (onlyChildrenOfSynced)
            {
                finalQuery += " join " + FilesSyncRecord.Files + " parent_files ON parent_files.status = ? AND rtrim(" + tableAlias + ".local_parent_path, ?) = parent_files.local_path";
                queryParams.Add(SyncStatus.Synced);
                queryParams.Add(PathEx.DirectorySeparatorString);
            }

            var whereClause = BuildWhereClause(out var whereClauseParams, tableAlias, retriableBefore, filter,
                targetType, transferType, includeRoot, includeRetriableErrors);
            if (whereClauseParams != null && whereClauseParams.Count > 0)
            {
                queryParams.AddRange(whereClauseParams);
            }

            finalQuery += whereClause;
            finalQuery = finalQuery + " order by " + tableAlias + "." + orderBy;
            if (count != null)
            {
                int countValue = count.GetValueOrDefault();
                finalQuery += " limit ? ";
                queryParams.Add(countValue);
            }

            IEnumerable<FilesSyncRecord> result = Write(conn => conn.PreparedQuery<FilesSyncRecord>(finalQuery, queryParams.ToArray()));
            return new ReadOnlyCollection<FilesSyncRecord>(result.ToList()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Services.FilesSync.Model.FilesSyncRecord> Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::GetAll(System.Nullable`1<System.DateTimeOffset>,System.Nullable`1<Amazon.CloudDrive.Services.FilesSync.SyncStatus>,System.Nullable`1<Amazon.CloudDrive.Services.TargetType>,System.Nullable`1<Amazon.CloudDrive.Services.FilesSync.SyncTransferType>,System.Nullable`1<System.Int32>,System.String,System.Boolean,System.Boolean,System.Boolean)' is null.");
        }

        /// <summary>
        /// An aggregate with no group by gives exactly one row, so Single cannot find zero or
        /// several rows.
        /// </summary>
        public TransferStatsValue GetGlobalStats()
        {
            return Read(delegate (SQLiteConnection conn)
            {
                IEnumerable<TransferStatsValue> result = conn.Query<TransferStatsValue>(GlobalStatsQuery);
                return result.Single();
            });
        }

        /// <summary>
        /// Counts non-root Errored rows plus Waiting rows that still carry a retriable error code.
        /// </summary>
        public int GetErroredCount()
        {
            return Read(GetErroredCount);
        }

        private int GetErroredCount(SQLiteConnection conn)
        {
            string tableAlias = "f";
            string errorCountClause = "select count(*) from " + FilesSyncRecord.Files + " " + tableAlias;
            var queryParams = new List<object>();
            var whereClause = BuildWhereClause(out var whereClauseParams, tableAlias, null, SyncStatus.Errored, null, null, includeRetriableErrors: true);
            if (whereClauseParams != null && whereClauseParams.Count > 0)
            {
                queryParams.AddRange(whereClauseParams);
            }

            var finalQueryString = errorCountClause + whereClause;
            return conn.ExecuteScalar<int>(finalQueryString, queryParams.ToArray());
        }

        /// <summary>
        /// total() returns 0.0 instead of NULL when no row matches, so the byte figure is a number
        /// even on an empty database. Only files count, not folders.
        /// </summary>
        private TransferCompletedStats GetTransferCompletedStats(SQLiteConnection conn)
        {
            const string transferCompletedStatsQuery = "select count(*) as '" + nameof(TransferCompletedStats.TransferCompletedCount) + "', total(size) as '" + nameof(TransferCompletedStats.TransferCompletedBytes) + "' from " + FilesSyncRecord.Files + " where status >= ? and target_type = ?";
            return conn.Query<TransferCompletedStats>(transferCompletedStatsQuery, SyncStatus.Synced, TargetType.File).Single();
        }

        public TransferRemainingStats GetTransferRemainingStats()
        {
            return Read(GetTransferRemainingStats) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Database.TransferRemainingStats Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::GetTransferRemainingStats()' is null.");
        }

        /// <summary>
        /// Rows marked for re-upload whose status is below Completed are still to be done.
        /// </summary>
        public int GetReuploadRemaining()
        {
            string query = $"select count(*) from {FilesSyncRecord.Files} where retry_reason = ? and status < ?";
            return Read(conn => conn.ExecuteScalar<int>(query, RetryReason.Reupdate, FinalizedTransferStatusStartValue));
        }

        /// <summary>
        /// Counts every row below Synced, including folders and the root, and its size total.
        /// total() gives 0.0 when there is none.
        /// </summary>
        private TransferRemainingStats GetTransferRemainingStats(SQLiteConnection conn)
        {
            const string transferRemainingStatsQuery = "select count(*) as '" + nameof(TransferRemainingStats.TransferRemainingCount) + "', total(size) as '" + nameof(TransferRemainingStats.TransferRemainingBytes) + "' from " + FilesSyncRecord.Files + " where status < ?";
            return conn.Query<TransferRemainingStats>(transferRemainingStatsQuery, SyncStatus.Synced).Single();
        }

        /// <summary>
        /// Starts with "where 1=1" so every filter can be appended with " and ". A status filter
        /// becomes OR terms, one for each SyncStatus value IsFlagSet reports.
        /// includeRetriableErrors adds Waiting rows whose error code is not None, Fatal or
        /// NodeNotFound inside the same parentheses. Example: filter Errored with that flag gives "
        /// and (f.status = &lt;Errored&gt; or (status = &lt;Waiting&gt; and error_code not in
        /// (...)))".
        /// </summary>
        private static string BuildWhereClause(out List<object> whereClauseParams, string tableAlias, DateTimeOffset? retriableBefore = null, SyncStatus? filter = null, TargetType? targetType = null, SyncTransferType? transferType = null, bool includeRoot = false, bool includeRetriableErrors = false)
        {
            if (includeRetriableErrors)
            {
                if (!filter.HasValue || !filter.Value.HasFlag(SyncStatus.Errored))
                {
                    Assume.ShouldNotHappen("Should only pass true to includeRetriableErrors if the TransferStatus filter includes Errored items");
                }
            }

            whereClauseParams = new List<object>();
            string result = " where 1=1";
            // A row is due when it has no next retry time or that time is at or before the given
            // moment.
            if (retriableBefore.HasValue)
            {
                result = result + " and (" + tableAlias + ".next_retry is null or " + tableAlias + ".next_retry <= ?)";
                whereClauseParams.Add(retriableBefore.Value);
            }

            if (filter.HasValue)
            {
                var statusFilterTerms = Enum.GetValues(typeof(SyncStatus)).Cast<SyncStatus>().Where(s => (filter.Value).IsFlagSet(s))
                    .Cast<int>().Select(s => $"{tableAlias}.status = {s}").ToList();
                result = result + " and (" + string.Join(" or ", statusFilterTerms);

                if (includeRetriableErrors)
                {
                    result += $" or (status = {(int) SyncStatus.Waiting} and error_code not in ({(int) TransferError.None}, {(int) TransferError.Fatal}, {(int) TransferError.NodeNotFound}))";
                }

                result += ")";
            }

            if (targetType.HasValue)
            {
                var typeFilterTerms = Enum.GetValues(typeof(TargetType)).Cast<TargetType>().Where(s => (targetType.Value).IsFlagSet(s))
                    .Cast<int>().Select(s => $"{tableAlias}.target_type = {s}").ToList();
                result = result + " and (" + string.Join(" or ", typeFilterTerms) + ")";
            }

            if (transferType.HasValue)
            {
                var transferTypeFilterTerms = Enum.GetValues(typeof(SyncTransferType)).Cast<SyncTransferType>()
                    .Where(s => (transferType.Value).IsFlagSet(s)).Cast<int>()
                    .Select(s => $"{tableAlias}.transfer_type = {s}").ToList();
                result = result + " and (" + string.Join(" or ", transferTypeFilterTerms) + ")";
            }

            // The root row is left out unless includeRoot is set.
            if (!includeRoot)
            {
                result = result + " and " + tableAlias + ".root = 0";
            }

            return result;
        }

        /// <summary>
        /// An unsaved record (Id 0) is inserted. If that did not insert a row, or the record
        /// already had an id, an update is tried. If the update touched no row, for example because
        /// the row was deleted meanwhile, it is inserted again. Constraint failures are logged.
        /// Unique violations are also counted and rethrown, while other constraint failures return
        /// false.
        /// </summary>
        private static bool UpdateOrInsertFileRecord(SQLiteConnection conn, [NotNull] FilesSyncRecord record)
        {
            bool result = false;
            try
            {
                if (record.Id == 0L)
                {
                    result = conn.Insert(record) == 1;
                }

                if (!result)
                {
                    result = conn.Update(record) == 1;
                }

                if (!result)
                {
                    result = conn.Insert(record) == 1;
                }
            }
            catch (SQLiteException ex) when (ex.Result == SQLite3.Result.Constraint)
            {
                App.Logger.Error(ex, string.Format("Failed to save record = [{0}] due to {1}", record, ex.Message));
                if (ex is UniqueConstraintViolationException)
                {
                    App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.Encountered, 1, ex.Message);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Stored as a setting. SyncRoot resolves it through the nodes table and gives null while
        /// it is unset.
        /// </summary>
        public string SyncRootNodeId
        {
            get => GetSetting<string>(null, nameof(SyncRootNodeId));
            set => SaveSetting(value, nameof(SyncRootNodeId));
        }

        public Node SyncRoot => SyncRootNodeId == null ? null : GetNodeByNodeId(SyncRootNodeId);

        [CanBeNull]
        public Node GetNodeByNodeId(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            Node result = Read(delegate (SQLiteConnection conn)
            {
                return conn.Table<Node>().Where((Node x) => x.NodeId == nodeId).FirstOrDefault();
            });
            return result;
        }

        /// <summary>
        /// The first parent of the node that is an AVAILABLE folder, or null when there is none.
        /// </summary>
        [CanBeNull]
        public Node GetParentFolder(string childNodeId)
        {
            if (childNodeId == null) throw new ArgumentNullException("childNodeId", "[NullGuard] childNodeId is null.");

            string query =
                "select parent_record.* from node_parents np\n" +
                "inner join nodes parent_record on parent_record.id = np.node_parent_id\n" +
                "where np.node_id = ?\n" +
                "AND parent_record.status = 'AVAILABLE'\n" +
                "AND parent_record.kind = 'FOLDER'\n" +
                "limit 1";
            List<Node> result = Read(delegate (SQLiteConnection conn)
            {
                return conn.Query<Node>(query, childNodeId);
            });
            return result.FirstOrDefault();
        }

        /// <summary>
        /// status must not be null, but an empty string drops the status filter. kind filters only
        /// when it is given.
        /// </summary>
        public List<Node> GetChildNodes(string nodeId, string kind = null, string status = "AVAILABLE")
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");
            if (status == null) throw new ArgumentNullException("status", "[NullGuard] status is null.");

            System.Text.StringBuilder query = new System.Text.StringBuilder("select n.* from node_parents np\n                inner join nodes n on np.node_id = n.id\n                where np.node_parent_id = ?");
            var queryParams = new List<object> { nodeId };
            if (!string.IsNullOrEmpty(status))
            {
                query.Append(" and n.status = ?");
                queryParams.Add(status);
            }

            if (!string.IsNullOrEmpty(kind))
            {
                query.Append(" and n.kind = ?");
                queryParams.Add(kind);
            }

            List<Node> result = Read(delegate (SQLiteConnection conn)
            {
                return conn.Query<Node>(query.ToString(), queryParams.ToArray());
            });
            return result ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node> Amazon.CloudDrive.Services.FilesSync.FilesSyncDatabase::GetChildNodes(System.String,System.String,System.String)' is null.");
        }

        /// <summary>
        /// Starts from the node's own parent links and repeatedly adds every link whose parent is a
        /// node already found. It then counts the collected node ids other than the starting node.
        /// </summary>
        public int GetDescendantNodeIdCount(string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException("nodeId", "[NullGuard] nodeId is null.");

            string fetchDescendantNodesRecursiveQuery =
                "with recursive parent_records(node_id, node_parent_id) as\n" +
                "\t\t\t\t            (select node_id, node_parent_id\n" +
                "\t\t\t\t\t        from node_parents\n" +
                "\t\t\t\t\t        where node_id = ?\n" +
                "\t\t\t\t\t        union all\n" +
                "\t\t\t\t\t        select n.node_id, n.node_parent_id\n" +
                "\t\t\t\t\t        from node_parents n\n" +
                "\t\t\t\t\t        inner join parent_records on parent_records.node_id = n.node_parent_id) \n" +
                "                        select count(node_id) from parent_records where node_id <> ?";
            return Read(conn => conn.ExecuteScalar<int>(fetchDescendantNodesRecursiveQuery, nodeId, nodeId));
        }

        /// <summary>
        /// Goes through the list overload, so the single save runs in the same write wrapper.
        /// </summary>
        public bool SaveNode(Node node)
        {
            if (node == null) throw new ArgumentNullException("node", "[NullGuard] node is null.");

            var nodes = new List<Node> { node };
            return SaveNode(nodes);
        }

        /// <summary>
        /// An empty list succeeds without opening a write. Otherwise the nodes are saved in order
        /// inside one TransactionWrite call, returning false at the first node that fails.
        /// </summary>
        public bool SaveNode(IList<Node> nodes)
        {
            if (nodes == null) throw new ArgumentNullException("nodes", "[NullGuard] nodes is null.");

            if (nodes.Count <= 0)
            {
                return true;
            }

            bool transactionResult = TransactionWrite(delegate (SQLiteConnection conn)
            {
                int count = nodes.Count;
                for (int i = 0; i < count; i++)
                {
                    Node node = nodes[i];
                    bool result = InternalSaveNode(conn, node);
                    if (!result)
                    {
                        return false;
                    }
                }

                return true;
            });

            return transactionResult;
        }

        /// <summary>
        /// A node's parent links are replaced only when it lists parents; a node with none keeps
        /// its stored links. Success means the node row counted 1 and every link was inserted. A
        /// node with 2 parents must give a count of 3.
        /// </summary>
        private bool InternalSaveNode(SQLiteConnection conn, Node node)
        {
            int changeCount = 0;
            List<NodeParentRecord> parentRecords = (from p in node.Parents
                                                    select new NodeParentRecord
                                                    {
                                                        NodeId = node.NodeId,
                                                        ParentNodeId = p
                                                    }).ToList();
            if (parentRecords.Count > 0)
            {
                conn.Execute("DELETE FROM node_parents WHERE node_id = ?", node.NodeId);
                changeCount += conn.InsertAll(parentRecords, false);
            }

            changeCount += conn.InsertOrReplace(node);
            return changeCount == 1 + parentRecords.Count;
        }

        /// <summary>
        /// Deletes the node, and by default its descendants, inside one TransactionWrite call.
        /// </summary>
        public bool DeleteNode(Node node, bool deleteChildren = true)
        {
            if (node == null) throw new ArgumentNullException("node", "[NullGuard] node is null.");

            bool result = TransactionWrite(delegate (SQLiteConnection conn)
            {
                return InternalDeleteNodeByNodeId(conn, node.NodeId, deleteChildren);
            });

            return result;
        }

        /// <summary>
        /// Descendant nodes are deleted before any parent links, because the recursive query finds
        /// them through node_parents. Removing the links first would leave those nodes unreachable.
        /// Each delete is checked with a count, and the node's own links and then the node itself
        /// go only after the earlier steps left nothing behind.
        /// </summary>
        private static bool InternalDeleteNodeByNodeId(SQLiteConnection conn, string nodeId, bool deleteChildren = true)
        {
            bool overallResult = true;
            if (deleteChildren)
            {
                string fetchDescendantNodesRecursiveQuery = "with recursive parent_records(node_id, node_parent_id) as (\nselect node_id, node_parent_id from node_parents where node_id = ?\nunion all select n.node_id, n.node_parent_id\nfrom node_parents n inner join parent_records on parent_records.node_id = n.node_parent_id) \nselect node_id from parent_records where node_id != ?";
                conn.Execute("delete from nodes where id in (" + fetchDescendantNodesRecursiveQuery + ");", nodeId, nodeId);

                int i = conn.ExecuteScalar<int>("select count(*) from nodes where id in (" + fetchDescendantNodesRecursiveQuery + ");", nodeId, nodeId);
                overallResult = i == 0;
                if (overallResult)
                {
                    conn.Execute("delete from node_parents where node_id in (" + fetchDescendantNodesRecursiveQuery + ");", nodeId, nodeId);
                    i = conn.ExecuteScalar<int>("select count(*) from node_parents where node_id in (" + fetchDescendantNodesRecursiveQuery + ");", nodeId, nodeId);
                    overallResult = i == 0;
                }
            }

            if (overallResult)
            {
                conn.Execute("delete from node_parents where node_id = ?", nodeId);
                int i = conn.ExecuteScalar<int>("select count(*) from node_parents where node_id = ?", nodeId);
                overallResult = i == 0;
            }

            if (overallResult)
            {
                conn.Execute("delete from nodes where id = ?", nodeId);
                int i = conn.ExecuteScalar<int>("select count(*) from nodes where id = ?", nodeId);
                overallResult = i == 0;
            }

            return overallResult;
        }

        /// <summary>
        /// Saves the new node. When the old node has a different id, it deletes the old node and
        /// its descendants. Exceptions are logged instead of thrown, naming the step that failed
        /// from whether the save had succeeded. The return value is the save result only.
        /// </summary>
        public bool UpdateNode([CanBeNull] Node oldNode, Node newNode)
        {
            if (newNode == null) throw new ArgumentNullException("newNode", "[NullGuard] newNode is null.");

            return Write(delegate (SQLiteConnection conn)
            {
                var result = false;
                try
                {
                    result = InternalSaveNode(conn, newNode);
                    if (oldNode != null && oldNode.NodeId != newNode.NodeId)
                    {
                        InternalDeleteNodeByNodeId(conn, oldNode.NodeId);
                    }
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, result ? "Failed to clean-up old node" : "Failed to save new node");
                }

                return result;
            });
        }
    }
}
