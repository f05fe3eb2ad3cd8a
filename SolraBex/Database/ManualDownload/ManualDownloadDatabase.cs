/*
 * Stores manual download records in a per-customer SQLite file and moves each record through
 * transfer statuses. Every status change runs as one SQL write passed to the inherited Write or
 * TransactionWrite helpers. Per-record changes re-read the affected rows in the same call and
 * publish one DownloadStatusEvent per row. Bulk operations publish a single database-level event
 * instead. Statuses that compare lower than FinalizedTransferStatusStartValue count as unfinished.
 * Per-record updates, cancellation, clearing and the remaining-work counts all rely on that enum
 * ordering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using NullGuard;
using Serilog;
using Serilog.Events;
using SQLite;

namespace Amazon.CloudDrive.Database.ManualDownload
{
    public class ManualDownloadDatabase: TransferDatabase, IManualDownloadDatabase
    {
        /// <summary>
        /// Each pair of columns gives a count and a byte total for the numeric status codes listed
        /// in its case expressions. The trailing "where 1=1" lets GetGlobalStats append " and ..."
        /// without checking whether a where clause already exists.
        /// </summary>
        private static readonly string GlobalStatsQuery = $@"
            select sum(case when d.status = 2 or d.status = 4 or d.status = 16 then 1 else 0 end) as {nameof(TransferStatsValue.InProgressCount)},
                   sum(case when d.status = 2 or d.status = 4 or d.status = 16 then d.size else 0 end) as {nameof(TransferStatsValue.InProgressBytes)},
                   sum(case when d.status = 1 then 1 else 0 end) as {nameof(TransferStatsValue.QueuedCount)},
                   sum(case when d.status = 1 then d.size else 0 end) as {nameof(TransferStatsValue.QueuedBytes)},
                   sum(case when d.status = 512 then 1 else 0 end) as {nameof(TransferStatsValue.FailedCount)},
                   sum(case when d.status = 512 then d.size else 0 end) as {nameof(TransferStatsValue.FailedBytes)},
                   sum(case when d.status = 32 or d.status = 1024 or d.status = 2048 then 1 else 0 end) as {nameof(TransferStatsValue.CompletedCount)},
                   sum(case when d.status = 32 or d.status = 1024 or d.status = 2048 then d.size else 0 end) as {nameof(TransferStatsValue.CompletedBytes)},
                   sum(case when d.status = 256 then 1 else 0 end) as {nameof(TransferStatsValue.CanceledCount)},
                   sum(case when d.status = 256 then d.size else 0 end) as {nameof(TransferStatsValue.CanceledBytes)} from downloads d where 1=1";

        /// <summary>
        /// Completed is treated as the first final status, so this relies on TransferStatus
        /// ordering. "status &lt; this" selects unfinished rows and "status &gt;= this" selects
        /// finished ones, in the SQL and the LINQ alike.
        /// </summary>
        public static readonly TransferStatus FinalizedTransferStatusStartValue = TransferStatus.Completed;

        private readonly IAppSettings _appSettings;
        private readonly IEventService _eventService;
        private readonly ITransferEventService _transferEventService;
        private const string DatabaseName = "download.db";

            
        /// <summary>
        /// Each dependency must be non-null, or ArgumentNullException is thrown before any field is
        /// set. A null or whitespace databasePath is replaced by a customer-specific "download.db"
        /// file under appInfo.DatabaseStoragePath. Any path other than the InMemoryDatabase value
        /// gets its parent directory created first, so a fresh install can open the file with the
        /// Create flag.
        /// </summary>
        public ManualDownloadDatabase(ICustomerInfo customer, IAppInfo appInfo, IAppSettings appSettings, IEventService eventService, ITransferEventService transferEventService, [AllowNull] string databasePath = null)
        {
            if (customer == null)
            {
                throw new ArgumentNullException(nameof(customer), "[NullGuard] customer is null.");
            }
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo), "[NullGuard] appInfo is null.");
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            }
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            }
            if (transferEventService == null)
            {
                throw new ArgumentNullException(nameof(transferEventService), "[NullGuard] transferEventService is null.");
            }
            this._appSettings = appSettings;
            this._eventService = eventService;
            this._transferEventService = transferEventService;
            if (string.IsNullOrWhiteSpace(databasePath))
            {
                databasePath = Path.Combine(appInfo.DatabaseStoragePath, customer.GetCustomerDatabaseFileName(DatabaseName));
            }
            if (databasePath != InMemoryDatabase)
            {
                Directory.GetParent(databasePath).Create();
            }
            Init(databasePath, appInfo, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }

        protected override int LatestDatabaseVersion
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Each lambda returns the version the schema is at after it runs. From version 0, both
        /// tables are created straight from the current record mappings, so it returns
        /// LatestDatabaseVersion and the version-1 step is not needed.
        /// </summary>
        protected override void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
            switch (fromVersion)
            {
                case 0:
                    migrate.Invoke((SQLiteConnection conn) => {
                        conn.CreateTable<DownloadRecord>(CreateFlags.None);
                        conn.CreateTable<SettingRecord>(CreateFlags.None);
                        return LatestDatabaseVersion;
                    });
                    break;
                case 1:
                    // From version 1, next_retry and retry_reason are added to the existing
                    // downloads table with raw ALTER TABLE statements. This keeps the existing
                    // rows, which CreateTable would not alter.
                    migrate.Invoke((SQLiteConnection conn) => {
                        string tableName = conn.GetMapping<DownloadRecord>().TableName;
                        conn.Execute($"alter table {tableName} add column next_retry bigint", new object[0]);
                        conn.Execute($"alter table {tableName} add column retry_reason integer", new object[0]);
                        return 2;
                    });
                    break;
            }
        }

        /// <summary>
        /// After migration, the on-disk columns of both tables are checked against the
        /// DownloadRecord and SettingRecord mappings.
        /// </summary>
        protected override void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
            EnsureColumnsMatch<DownloadRecord>(conn);
            EnsureColumnsMatch<SettingRecord>(conn);
        }

        public IEnumerator<DownloadRecord> GetEnumerator()
        {
            return new ManualDownloadDatabaseEnumerator(this) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IEnumerator`1<Amazon.CloudDrive.Database.ManualDownload.DownloadRecord> Amazon.CloudDrive.Database.ManualDownload.ManualDownloadDatabase::GetEnumerator()' is null.");
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator() ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.IEnumerator Amazon.CloudDrive.Database.ManualDownload.ManualDownloadDatabase::System.Collections.IEnumerable.GetEnumerator()' is null.");
        }

        /// <summary>Adds a new manual download record to the database.</summary>
        /// <param name="record">The new record to add to the database.</param>
        public bool AddDownloadRecord(DownloadRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }
            // InternalAddDownloadRecord runs inside a transaction. The event is published only
            // when exactly one row was inserted, so a failed insert produces no notification.
            int rowsAffected = this.TransactionWrite((SQLiteConnection conn) => InternalAddDownloadRecord(record, conn), 10, "AddDownloadRecord");
            bool result = rowsAffected == 1;
            if (result)
            {
                this._transferEventService.Publish(record.ToEvent<DownloadStatusEvent>());
            }
            return result;
        }

        /// <summary>
        /// The inserted row takes over the status of an existing unfinished record with the same
        /// Path, so re-adding a path in progress does not restart it as new. With no such record,
        /// the record keeps the status it already carries. It is always inserted as a new row.
        /// </summary>
        protected static int InternalAddDownloadRecord(DownloadRecord record, SQLiteConnection conn)
        {
            int result = 0;
            int foundExisting = conn.Table<DownloadRecord>().Where((DownloadRecord x) => x.Path == record.Path && x.Status < FinalizedTransferStatusStartValue).Count();
            if (foundExisting >= 1)
            {
                DownloadRecord existingRecord = conn.Table<DownloadRecord>().Where((DownloadRecord x) => x.Path == record.Path && x.Status < FinalizedTransferStatusStartValue).First();
                record.Status = existingRecord.Status;
            }
            result = conn.Insert(record);
            return result;
        }

        /// <summary>
        /// Updates a download record as Processing.
        /// </summary>
        /// <param name="record">The download record to mark as Processing.</param>
        public bool SetProcessing(DownloadRecord record, DateTimeOffset statusChanged)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }
            long millisecondsForRequest = Convert.ToInt64((DateTimeOffset.Now - record.Added).TotalMilliseconds);
            global::Amazon.CloudDrive.App.AddHealthMetric("DownloadStatus", new Dictionary<string, long>
            {
                {
                    "Processing",
                    millisecondsForRequest
                }
            }, null, LogEventLevel.Information, null);
            string query = "update downloads set status = ?, status_changed = ? where path = ? and node_id = ? and status < ?";
            List<object> queryArgs = new List<object>
            {
                TransferStatus.Processing,
                statusChanged,
                record.Path,
                record.NodeId,
                FinalizedTransferStatusStartValue
            };
            // The in-memory record is changed only when the UPDATE touched a row, so caller state
            // matches the database. The follow-up SELECT matches on path alone, so every
            // unfinished row sharing that path is re-read and gets an event.
            List<DownloadRecord> updatedRecords = this.TransactionWrite((SQLiteConnection conn) => {
                bool success = conn.Execute(query, queryArgs.ToArray()) >= 1;
                if (success)
                {
                    record.Status = TransferStatus.Processing;
                    record.StatusChanged = statusChanged;
                }
                if (success)
                {
                    return conn.Query<DownloadRecord>("select * from downloads where path = ? and status < ?", new object[]
                    {
                        record.Path,
                        FinalizedTransferStatusStartValue
                    });
                }
                return new List<DownloadRecord>(0);
            }, 10, "SetProcessing");
            foreach (DownloadRecord i in updatedRecords)
            {
                this._transferEventService.Publish(i.ToEvent<DownloadStatusEvent>());
            }
            return updatedRecords.Count > 0;
        }

        /// <summary>
        /// Updates a download record with the provided data.
        /// </summary>
        /// <param name="record">The record to be update in the database.</param>
        /// <param name="status">The new status to give the record.</param>
        public bool UpdateStatus(DownloadRecord record, TransferStatus status, DateTimeOffset statusChanged, TransferError errorCode)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }
            Require.AreNotEqual(status, TransferStatus.Processing, nameof(status), "Not allowed to update status to Processing, use SetProcessing() method.");
            Require.AreNotEqual(status, TransferStatus.Waiting, nameof(status), "Not allowed to update status to Waiting.");
            long millisecondsForRequest = Convert.ToInt64((DateTimeOffset.Now - record.Added).TotalMilliseconds);
            // Once retries reach the limit, any status other than Completed or Ignored becomes
            // Errored. Example with ManualDownloadMaxRetries = 3: a record with Retries = 3 asked
            // to go to Retrying ends as Errored. The retries column is then not incremented,
            // because the status is no longer Retrying.
            if (status != TransferStatus.Completed && status != TransferStatus.Ignored && record.Retries >= this._appSettings.ManualDownloadMaxRetries)
            {
                status = TransferStatus.Errored;
                global::Amazon.CloudDrive.App.AddHealthMetric(HealthMetrics.Fatal.ManualDownloadMaxRetriesExceeded, 1L, null, LogEventLevel.Information);
            }
            string query = "update downloads set status = ?, status_changed = ?, error_code = ? where path = ? and node_id = ? and status < ?";
            List<object> queryArgs = new List<object>
            {
                status,
                statusChanged,
                errorCode,
                record.Path,
                record.NodeId,
                FinalizedTransferStatusStartValue
            };
            // Only non-network retries increase the stored retries count, so network failures do
            // not use up the retry limit. The in-memory record.Retries is not changed here.
            if (status == TransferStatus.Retrying && errorCode != TransferError.NetworkError)
            {
                query = "update downloads set status = ?, status_changed = ?, error_code = ?, retries = retries + 1 where path = ? and node_id = ? and status < ?";
            }
            if (errorCode != TransferError.None)
            {
                global::Amazon.CloudDrive.App.AddHealthMetric("DownloadError", new Dictionary<string, long>
                {
                    {
                        errorCode.ToString(),
                        millisecondsForRequest
                    }
                }, null, LogEventLevel.Information);
            }
            // The status metric is recorded before the write, so it is emitted even when the
            // UPDATE matches no row.
            if (status != TransferStatus.None)
            {
                global::Amazon.CloudDrive.App.AddHealthMetric("DownloadStatus", new Dictionary<string, long>
                {
                    {
                        status.ToString(),
                        millisecondsForRequest
                    }
                }, null, LogEventLevel.Information);
            }
            List<DownloadRecord> updatedRecords = this.TransactionWrite((SQLiteConnection conn) => {
                bool success = conn.Execute(query, queryArgs.ToArray()) >= 1;
                if (success)
                {
                    record.Status = status;
                    record.StatusChanged = statusChanged;
                    record.ErrorCode = errorCode;
                }
                if (success)
                {
                    // Rows are re-read by path and the new status, so other rows with the same
                    // path already in that status are published too.
                    return conn.Query<DownloadRecord>("select * from downloads where path = ? and status = ?", new object[]
                    {
                        record.Path,
                        status
                    });
                }
                return new List<DownloadRecord>(0);
            }, 10, "UpdateStatus");
            foreach (DownloadRecord i in updatedRecords)
            {
                this._transferEventService.Publish(i.ToEvent<DownloadStatusEvent>());
            }
            return updatedRecords.Count > 0;
        }

        /// <summary>Atomically resets a download record to Waiting.</summary>
        public bool ResetToWaiting(DownloadRecord record, DateTimeOffset statusChanged, TransferError errorCode)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }
            long millisecondsForRequest = Convert.ToInt64((DateTimeOffset.Now - record.Added).TotalMilliseconds);
            global::Amazon.CloudDrive.App.AddHealthMetric("DownloadStatus", new Dictionary<string, long>
            {
                {
                    "Waiting",
                    millisecondsForRequest
                }
            }, null, LogEventLevel.Information, null);
            string query = "update downloads set status = ?, status_changed = ?, error_code = ? where path = ? and node_id = ? and status < ?";
            List<object> queryArgs = new List<object>
            {
                TransferStatus.Waiting,
                statusChanged,
                errorCode,
                record.Path,
                record.NodeId,
                FinalizedTransferStatusStartValue
            };
            List<DownloadRecord> updatedRecords = this.TransactionWrite((SQLiteConnection conn) => {
                bool success = conn.Execute(query, queryArgs.ToArray()) >= 1;
                if (success)
                {
                    record.Status = TransferStatus.Waiting;
                    record.StatusChanged = statusChanged;
                }
                if (success)
                {
                    return conn.Query<DownloadRecord>("select * from downloads where path = ? and node_id = ? and status < ?", new object[]
                    {
                        record.Path,
                        record.NodeId,
                        FinalizedTransferStatusStartValue
                    });
                }
                return new List<DownloadRecord>(0);
            }, 10, "ResetToWaiting");
            foreach (DownloadRecord i in updatedRecords)
            {
                this._transferEventService.Publish(i.ToEvent<DownloadStatusEvent>());
            }
            return updatedRecords.Count > 0;
        }

        /// <summary>Deletes records that are considered Completed in the download database.</summary>
        public int ClearCompleted()
        {
            // Every row at or past the finalized status is deleted, whatever its age. The clear
            // event is published even when no row was removed.
            int result = this.Write((SQLiteConnection conn) => {
                return conn.Execute("delete from downloads where status >= ?", new object[]
                {
                    FinalizedTransferStatusStartValue
                });
            }, 10, "ClearCompleted");
            this._eventService.Publish(new DownloadDatabaseClearCompletedEvent(this));
            return result;
        }

        /// <summary>Resets downloads in Error state to be Waiting.</summary>
        public int RetryErroredRecords([AllowNull] out DateTimeOffset? statusChangeDate)
        {
            // statusChangeDate stays null unless at least one Errored row was reset. In that case
            // it holds the same timestamp that was written to those rows, so callers can find
            // exactly this batch.
            statusChangeDate = null;
            // Retries and error_code are zeroed so the reset rows get the full retry limit again
            // in UpdateStatus.
            string cmd = "update downloads set status = ?, status_changed = ?, retries = 0, error_code = 0 where status = ?";
            DateTimeOffset batchDateClosure = DateTimeOffset.Now;
            int result = this.Write((SQLiteConnection conn) => conn.Execute(cmd, new object[]
            {
                TransferStatus.Waiting,
                batchDateClosure,
                TransferStatus.Errored
            }), 10, "RetryErroredRecords");
            if (result != 0)
            {
                statusChangeDate = batchDateClosure;
            }
            this._eventService.Publish(new DownloadDatabaseRetryErroredRecordsEvent(this));
            return result;
        }

        /// <summary>Cancels all of the records in the download that have not yet started or finalized some status.</summary>
        public int CancelPendingDownload()
        {
            // Every unfinished row becomes Canceled, including rows currently Processing or
            // Retrying. Finished rows keep their status.
            string cmd = "update downloads set status = ?, status_changed = ? where status < ?";
            int result = this.Write((SQLiteConnection conn) => conn.Execute(cmd, new object[]
            {
                TransferStatus.Canceled,
                DateTimeOffset.Now,
                FinalizedTransferStatusStartValue
            }), 10, "CancelPendingDownload");
            this._eventService.Publish(new DownloadDatabaseCancelPendingEvent(this));
            return result;
        }

        /// <summary>
        /// When the application starts, we mark any record that is still marked as processing
        /// as needing to be run again.
        /// </summary>
        public int ResetNonFinalizedToWaiting()
        {
            // Only Processing and Retrying rows are reset to Waiting; other unfinished statuses
            // are left as they are.
            int result = this.Write((SQLiteConnection conn) => conn.Execute("update downloads set status = ?, status_changed = ? where status = ? or status = ?", new object[]
            {
                TransferStatus.Waiting,
                DateTimeOffset.Now,
                TransferStatus.Processing,
                TransferStatus.Retrying
            }), 10, "ResetNonFinalizedToWaiting");
            this._eventService.Publish(new DownloadDatabaseResetProcessingEvent(this));
            return result;
        }

        /// <summary>Fetches all the download records in the database.</summary>
        public IReadOnlyCollection<DownloadRecord> GetAll(DateTimeOffset cutOffDate = default, TransferStatus? filter = default, int? count = default, bool filterRetries = false, bool includeRetriableErrors = false)
        {
            // includeRetriableErrors only widens the filter clause, so passing it without an
            // Errored filter flags an assumption. The query still runs.
            if (includeRetriableErrors)
            {
                if (filter == null || !filter.Value.HasFlag(TransferStatus.Errored))
                {
                    Assume.ShouldNotHappen("Should only pass true to includeRetriableErrors if the TransferStatus filter includes Errored items");
                }
            }
            return this.Read((SQLiteConnection conn) => {
                TableMapping tableMapping = conn.GetMapping<DownloadRecord>();
                List<object> queryArgs = new List<object>();
                // With the default cutOffDate, rows are compared against the smallest
                // DateTimeOffset value. The cut-off is always the first bound parameter, ahead of
                // the limit.
                string query = "select * from " + tableMapping.TableName + " where status_changed >= ?";
                queryArgs.Add(cutOffDate);
                if (filter != null)
                {
                    // Each TransferStatus value for which filter.Value.IsFlagSet returns true
                    // becomes "status = N", and these are joined with "or". For example, a filter
                    // with two flags set yields "and (status = a or status = b".
                    List<string> filters = Enum.GetValues(typeof(TransferStatus)).Cast<TransferStatus>().Where((TransferStatus s) => filter.Value.IsFlagSet(s)).Cast<int>().Select((int s) => $"status = {s}").ToList<string>();
                    query = query + " and (" + string.Join(" or ", filters);
                    if (includeRetriableErrors)
                    {
                        // The extra alternative uses fixed literal integer values written by the
                        // interpolation, not enum names. It is placed inside the same parentheses
                        // as the status alternatives.
                        query += $" or (status = {1:D} and error_code not in ({0:D}, {3:D}, {1:D}))";
                    }
                    query += ")";
                }
                if (count != null)
                {
                    // The limit is applied with no ORDER BY, so which rows are returned is decided
                    // by SQLite.
                    query += " limit ?";
                    queryArgs.Add(count.Value);
                }
                return new ReadOnlyCollection<DownloadRecord>(conn.Query<DownloadRecord>(query, queryArgs.ToArray()));
            }, 10, "GetAll") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.IReadOnlyCollection`1<Amazon.CloudDrive.Database.ManualDownload.DownloadRecord> Amazon.CloudDrive.Database.ManualDownload.ManualDownloadDatabase::GetAll(System.DateTimeOffset,System.Nullable`1<Amazon.CloudDrive.Database.TransferStatus>,System.Nullable`1<System.Int32>,System.Boolean,System.Boolean)' is null.");
        }

        /// <returns>The count of unfinished files and folders in the download database.</returns>
        public int GetRemainingFilesAndFoldersCount(DateTimeOffset cutOffDate = default)
        {
            return this.Read((SQLiteConnection conn) => GetRemainingFilesAndFoldersCount(conn, cutOffDate), 10, "GetRemainingFilesAndFoldersCount");
        }

        private int GetRemainingFilesAndFoldersCount(SQLiteConnection conn, DateTimeOffset cutOffDate = default)
        {
            // The count covers every unfinished record changed at or after the cut-off, with no
            // filter on node_kind. It can therefore differ from GetTransferRemainingStats.
            return conn.Table<DownloadRecord>().Where((DownloadRecord x) => x.Status < FinalizedTransferStatusStartValue && x.StatusChanged >= cutOffDate).Count();
        }

        /// <returns>Returns a model containing the remaining transfer count and bytes to be transferred.</returns>
        public TransferRemainingStats GetTransferRemainingStats(DateTimeOffset cutOffDate = default)
        {
            return this.Read((SQLiteConnection conn) => GetTransferRemainingStats(conn, cutOffDate), 10, "GetTransferRemainingStats") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Database.TransferRemainingStats Amazon.CloudDrive.Database.ManualDownload.ManualDownloadDatabase::GetTransferRemainingStats(System.DateTimeOffset)' is null.");
        }

        private TransferRemainingStats GetTransferRemainingStats(SQLiteConnection conn, DateTimeOffset cutOffDate = default)
        {
            // An aggregate with no GROUP BY always returns exactly one row, so Single() succeeds
            // even on an empty table. SQLite's total() yields 0.0 rather than NULL when nothing
            // matches. Only FILE and FOLDER node kinds are counted.
            string cmd = "select count() as 'TransferRemainingCount', total(size) as 'TransferRemainingBytes' from downloads where status < ? and node_kind in (?, ?) and status_changed >= ?";
            return conn.Query<TransferRemainingStats>(cmd, new object[]
            {
                FinalizedTransferStatusStartValue,
                "FILE",
                "FOLDER",
                cutOffDate
            }).Single<TransferRemainingStats>();
        }

        /// <summary>
        /// With a null cut-off all rows are summed. SQLite's sum() returns NULL when no rows match.
        /// </summary>
        public TransferStatsValue GetGlobalStats(DateTimeOffset? cutOffDate = null)
        {
            return this.Read(conn => {
                string query = GlobalStatsQuery;
                if (cutOffDate != null)
                {
                    // The cut-off is written into the SQL text as UtcTicks rather than bound as a
                    // parameter. It therefore compares status_changed against a tick number,
                    // unlike the other queries here, which bind a DateTimeOffset.
                    query += $" and d.status_changed >= {cutOffDate.Value.UtcTicks}";
                }
                return conn.Query<TransferStatsValue>(query).Single();
            }, 10, "GetGlobalStats");
        }
    }
}
