/*
 * Wraps SQLite access for derived databases. Init opens the file, and Open runs migrations. Every
 * Read, Write and transaction helper goes through Run, which takes the shared lock, picks the
 * current connection and retries when the database is busy. A bulk load swaps in an in-memory
 * connection that Connection prefers until the copy is written back or dropped. The static Attach
 * helpers open a separate connection with the database files attached for cross-database queries.
 * Settings are stored as invariant-culture text and parsed back by the requested type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Serilog;
using SQLite;

namespace Amazon.CloudDrive.Database
{
    /// <summary>
    /// One SQLite file per database: a single connection guarded by a reentrant lock, versioned
    /// migrations kept in "pragma user_version", and key/value settings in the settings table.
    /// </summary>
    public abstract class BaseDatabase
    {
        /// <summary>
        /// SQLite's name for a private in-memory database, used for the bulk-load and attach
        /// connections.
        /// </summary>
        public const string InMemoryDatabase = ":memory:";
        protected const string MetricsDatabaseName = "app-metrics.db";

        /// <summary>
        /// One lock guards both connections. Monitor is reentrant, so a holder of
        /// GetWriteConnectionLock can still call Read and Write on the same thread.
        /// </summary>
        private readonly object _lock = new object();
        private SQLiteOpenFlags _flags;
        private SQLiteConnection _connection;
        private SQLiteConnection _bulkConnection;

        public string DatabasePath { get; private set; }

        /// <summary>True while a bulk load works on an in-memory copy (or for a database opened in memory).</summary>
        public bool IsInMemoryDatabase => _bulkConnection != null || DatabasePath == InMemoryDatabase;

        /// <summary>
        /// Page count times page size, e.g. 1000 pages of 4096 bytes gives 4,096,000 bytes.
        /// </summary>
        public long DatabaseMemoryUsed => Read(conn => conn.ExecuteScalar<long>("pragma page_count") * conn.ExecuteScalar<long>("pragma page_size"));

        /// <summary>
        /// Open keeps migrating while the stored user_version is below this number.
        /// </summary>
        protected abstract int LatestDatabaseVersion { get; }

        /// <summary>Called with the stored version; a step passed to migrate returns the version it leaves the database at.</summary>
        protected virtual void MigrateDatabase(int fromVersion, Action<Func<SQLiteConnection, int>> migrate)
        {
        }

        /// <summary>
        /// Runs after the migration loop on every open, e.g. to call EnsureColumnsMatch for each
        /// table.
        /// </summary>
        protected virtual void EnsureSchemaMatchesAfterMigration(SQLiteConnection conn)
        {
        }

        protected void Init(string path, IAppInfo appInfo, SQLiteOpenFlags flags)
        {
            DatabasePath = path ?? throw new ArgumentNullException(nameof(path));
            _flags = flags;
            lock (_lock)
            {
                // Opening here makes migrations run during Init instead of on first use.
                Open();
            }
        }

        /// <summary>
        /// Prefers the bulk-load copy, then the open file connection. Otherwise it reopens, e.g.
        /// after DeleteDatabase cleared the connection. Callers reach it under the lock through
        /// Run.
        /// </summary>
        private SQLiteConnection Connection => _bulkConnection ?? _connection ?? Open();

        private SQLiteConnection Open()
        {
            // SQLite waits up to 30 seconds for other connections' locks before reporting Busy,
            // which Run then retries.
            _connection = new SQLiteConnection(DatabasePath, _flags) { BusyTimeout = TimeSpan.FromSeconds(30) };
            var version = _connection.ExecuteScalar<int>("pragma user_version");
            while (version < LatestDatabaseVersion)
            {
                var from = version;
                // Each step and its user_version update share one transaction, so a failing step
                // rolls back and leaves the stored version unchanged.
                MigrateDatabase(from, step => _connection.RunInTransaction(() =>
                {
                    version = step(_connection);
                    _connection.Execute($"pragma user_version = {version}");
                }));
                // Ends the loop when no step ran or a step did not raise the version. For example,
                // starting at 2 with no step for 2 leaves version at 2 and stops instead of
                // looping forever.
                if (version <= from)
                {
                    break;
                }

                Log.Information("{0} migrated from version {1} to {2}", GetType().Name, from, version);
            }

            EnsureSchemaMatchesAfterMigration(_connection);
            return _connection;
        }

        /// <summary>Adds the columns (and indexes) of T's mapping that the table lacks.</summary>
        protected void EnsureColumnsMatch<T>(SQLiteConnection conn)
        {
            conn.CreateTable<T>();
        }

        protected T Read<T>(Func<SQLiteConnection, T> read, int retries = 3, [CallerMemberName] string operation = null)
        {
            // retries counts extra attempts, so the default of 3 allows four tries in all.
            return Run(read, retries, operation);
        }

        protected T Write<T>(Func<SQLiteConnection, T> write, int retries = 3, [CallerMemberName] string operation = null)
        {
            return Run(write, retries, operation);
        }

        protected T TransactionRead<T>(Func<SQLiteConnection, T> read, int retries = 3, [CallerMemberName] string operation = null)
        {
            // The transaction sits inside Run, so a retry after a busy error reruns the whole
            // transaction.
            return Run(conn => Transaction(conn, read), retries, operation);
        }

        protected T TransactionWrite<T>(Func<SQLiteConnection, T> write, int retries = 3, [CallerMemberName] string operation = null)
        {
            return Run(conn => Transaction(conn, write), retries, operation);
        }

        /// <summary>Runs func in a transaction (a savepoint when one is open) that is rolled back if func throws.</summary>
        protected static T Transaction<T>(SQLiteConnection conn, Func<SQLiteConnection, T> func)
        {
            var result = default(T);
            // RunInTransaction takes an Action, so the closure captures the result.
            conn.RunInTransaction(() => result = func(conn));
            return result;
        }

        /// <summary>Runs func under the lock; a busy or locked database is retried, then reported as DatabaseRetryFailedException.</summary>
        private T Run<T>(Func<SQLiteConnection, T> func, int retries, string operation)
        {
            // With retries 3, attempts 0 to 3 run. A busy failure on attempt 3 throws and reports
            // 4 attempts, and the waits between tries are 100, 200 and 300 ms.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    lock (_lock)
                    {
                        // The lock sits inside the try, so it is released before the catch sleeps,
                        // and other threads can use the database during the wait.
                        return func(Connection);
                    }
                }
                catch (SQLiteException ex) when (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Locked)
                {
                    if (attempt >= retries)
                    {
                        throw new DatabaseRetryFailedException($"{GetType().Name}.{operation} failed after {attempt + 1} attempts", ex);
                    }

                    Log.Warning(ex, "{0}.{1} hit a busy database, retrying", GetType().Name, operation);
                    Thread.Sleep(100 * (attempt + 1));
                }
            }
        }

        /// <summary>Holds the database's lock until disposed, so the caller's reads and writes run without others in between.</summary>
        public IDisposable GetWriteConnectionLock(string reason, TimeSpan timeout = default)
        {
            // The default timeout means waiting with no limit.
            if (!Monitor.TryEnter(_lock, timeout == default ? Timeout.InfiniteTimeSpan : timeout))
            {
                throw new DatabaseWriteLockTimeoutException($"Timed out after {timeout} waiting for the {GetType().Name} lock: {reason}");
            }

            return new Releaser(_lock);
        }

        protected T GetSetting<T>(T defaultValue = default, [CallerMemberName] string key = null)
        {
            // key defaults to the calling member's name, so a property named X reads and writes
            // the setting "X".
            var record = Read(conn => conn.Find<SettingRecord>(key));
            if (record?.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // A Nullable type parses as its underlying type, e.g. int? reads "42" as 42.
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type == typeof(string))
                {
                    return (T)(object)record.Value;
                }

                if (type == typeof(DateTimeOffset))
                {
                    return (T)(object)DateTimeOffset.Parse(record.Value, CultureInfo.InvariantCulture);
                }

                if (type == typeof(TimeSpan))
                {
                    return (T)(object)TimeSpan.Parse(record.Value, CultureInfo.InvariantCulture);
                }

                // Enum.Parse accepts a member name or numeric text. Other types go through
                // Convert.ChangeType with the invariant culture.
                return (T)(type.IsEnum ? Enum.Parse(type, record.Value) : Convert.ChangeType(record.Value, type, CultureInfo.InvariantCulture));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
                // Text that doesn't parse is logged and yields defaultValue instead of an
                // exception.
                Log.Error(ex, "Setting {0} holds {1}, which is not a {2}", key, record.Value, typeof(T).Name);
                return defaultValue;
            }
        }

        protected void SaveSetting<T>(T value, [CallerMemberName] string key = null)
        {
            // DateTimeOffset uses the round-trip "o" format, which keeps the offset for
            // GetSetting's parse. Other IFormattable values use the invariant culture, so 1.5 is
            // stored as "1.5" in every locale.
            var text = value is DateTimeOffset date ? date.ToString("o", CultureInfo.InvariantCulture)
                : value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : value?.ToString();
            var record = new SettingRecord { Name = key, Type = typeof(T).FullName, Value = text };
            // InsertOrReplace overwrites any existing row with the same key.
            Write(conn => conn.InsertOrReplace(record));
        }

        public static string EscapeString(string value)
        {
            // Doubles single quotes for use inside an SQL string literal, e.g. it's becomes it''s.
            return value?.Replace("'", "''");
        }

        public void Analyze()
        {
            Write(conn => conn.Execute("analyze"));
        }

        public void Optimize()
        {
            Write(conn => conn.Execute("pragma optimize"));
        }

        /// <summary>Works on an in-memory copy of the file until BulkLoadFinish writes it back or BulkLoadRollback drops it.</summary>
        public void BulkLoadStart()
        {
            lock (_lock)
            {
                // Skipped when a bulk load is already running or the database itself is in memory.
                if (IsInMemoryDatabase)
                {
                    return;
                }

                var memory = new SQLiteConnection(InMemoryDatabase);
                // The file is attached as "disk" so its schema and rows can be copied into main.
                memory.Execute("attach database ? as disk", DatabasePath);
                var tables = memory.Query<SchemaRow>("select name, sql from disk.sqlite_master where type = 'table' and name not like 'sqlite_%'");
                foreach (var table in tables)
                {
                    memory.Execute(table.Sql);
                }

                CopyTables(memory, tables, "disk", "main");
                // Indexes are created after the rows are copied. A null sql marks SQLite's
                // automatic indexes, which are excluded.
                foreach (var index in memory.Query<SchemaRow>("select name, sql from disk.sqlite_master where type = 'index' and sql is not null"))
                {
                    memory.Execute(index.Sql);
                }

                memory.Execute("detach database disk");
                // From here Connection returns this copy and IsInMemoryDatabase is true.
                _bulkConnection = memory;
            }
        }

        public void BulkLoadFinish()
        {
            lock (_lock)
            {
                if (_bulkConnection == null)
                {
                    return;
                }

                _bulkConnection.Execute("attach database ? as disk", DatabasePath);
                var tables = _bulkConnection.Query<SchemaRow>("select name, sql from main.sqlite_master where type = 'table' and name not like 'sqlite_%'");
                // A single transaction gives the file every table's new rows or none of them.
                _bulkConnection.RunInTransaction(() => CopyTables(_bulkConnection, tables, "main", "disk"));
                _bulkConnection.Execute("detach database disk");
                // Dropping the copy returns Connection to the file connection.
                BulkLoadRollback();
            }
        }

        public void BulkLoadRollback()
        {
            lock (_lock)
            {
                _bulkConnection?.Dispose();
                _bulkConnection = null;
            }
        }

        private static void CopyTables(SQLiteConnection conn, IEnumerable<SchemaRow> tables, string from, string to)
        {
            // Quotes each name as an SQL identifier and doubles inner quotes, e.g. my"t becomes
            // "my""t".
            foreach (var name in tables.Select(t => "\"" + t.Name.Replace("\"", "\"\"") + "\""))
            {
                conn.Execute($"delete from {to}.{name}");
                // Deleting then inserting replaces the target rows wholesale. select * relies on
                // both tables having the same column order.
                conn.Execute($"insert into {to}.{name} select * from {from}.{name}");
            }
        }

        /// <summary>Closes the database and deletes its file; the next access creates a new one.</summary>
        public static void DeleteDatabase(BaseDatabase db)
        {
            lock (db._lock)
            {
                db.BulkLoadRollback();
                // With the connection cleared, the next access goes through Open, which creates a
                // new file and reruns every migration.
                db._connection?.Dispose();
                db._connection = null;
                if (db.DatabasePath != InMemoryDatabase)
                {
                    // Removes the journal and WAL side files too.
                    foreach (var suffix in new[] { "", "-journal", "-wal", "-shm" })
                    {
                        File.Delete(db.DatabasePath + suffix);
                    }
                }
            }
        }

        /// <summary>Runs func on a connection where the files of a and b are attached as aliasA and aliasB.</summary>
        public static T Attach<T>(BaseDatabase a, BaseDatabase b, string aliasA, string aliasB, Func<SQLiteConnection, T> func, int retries = 3, [CallerMemberName] string operation = null)
        {
            // Takes a's lock and then b's, each with its own retry loop, so neither database is
            // used by other threads while the attached connection works.
            return a.Run(_ => b.Run(__ => RunAttached(func, (a, aliasA), (b, aliasB)), retries, operation), retries, operation);
        }

        public static T Attach<T>(BaseDatabase db, string alias, Func<SQLiteConnection, T> func, int retries = 3, [CallerMemberName] string operation = null)
        {
            return db.Run(_ => RunAttached(func, (db, alias)), retries, operation);
        }

        private static T RunAttached<T>(Func<SQLiteConnection, T> func, params (BaseDatabase Db, string Alias)[] databases)
        {
            // During a bulk load the current data lives only in memory, and attaching ":memory:"
            // would open a new empty database.
            if (databases.Any(d => d.Db.IsInMemoryDatabase))
            {
                throw new NotSupportedException("An in-memory database cannot be attached to another connection");
            }

            // Disposing the connection when func returns closes it and its attachments with it.
            using (var conn = new SQLiteConnection(InMemoryDatabase) { BusyTimeout = TimeSpan.FromSeconds(30) })
            {
                foreach (var (db, alias) in databases)
                {
                    // The path goes in as a parameter, and the alias is quoted as an identifier.
                    conn.Execute($"attach database ? as \"{alias}\"", db.DatabasePath);
                }

                return func(conn);
            }
        }

        private sealed class Releaser : IDisposable
        {
            private object _lock;

            public Releaser(object lockObject)
            {
                _lock = lockObject;
            }

            public void Dispose()
            {
                // The exchange makes a second Dispose do nothing. Monitor.Exit must run on the
                // thread that took the lock.
                var lockObject = Interlocked.Exchange(ref _lock, null);
                if (lockObject != null)
                {
                    Monitor.Exit(lockObject);
                }
            }
        }

        private class SchemaRow
        {
            /// <summary>
            /// Columns of sqlite_master read by the bulk-load schema queries.
            /// </summary>
            [Column("name")]
            public string Name { get; set; }

            [Column("sql")]
            public string Sql { get; set; }
        }
    }
}
