// Stand-in for the sqlite-net library the app used (a customised fork the registry does not serve):
// a connection over SQLitePCLRaw (e_sqlite3) with the ORM calls the app's databases make.
// Storage: bool, enums and integers as integer; DateTime/TimeSpan as ticks and DateTimeOffset as UTC ticks (bigint);
// double/float/decimal as float; Guid as text; byte[] as blob.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SQLitePCL;

namespace SQLite
{
    public class SQLiteConnection : IDisposable
    {
        // Shared by all connections, so a column taken from an exception equals the one from GetMapping.
        private static readonly ConcurrentDictionary<Type, TableMapping> Mappings = new ConcurrentDictionary<Type, TableMapping>();

        private sqlite3 _db;
        /// <summary>
        /// The constructor never sets a busy timeout, so until BusyTimeout is assigned, a database
        /// locked by another connection fails at once with Busy; sqlite-net's constructor sets a
        /// non-zero timeout when it opens.
        /// </summary>
        private TimeSpan _busyTimeout;
        private int _savepoint;

        static SQLiteConnection()
        {
            Batteries_V2.Init();
        }

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create)
        {
            DatabasePath = databasePath;
            var rc = raw.sqlite3_open_v2(databasePath, out _db, (int)openFlags, null);
            if (rc != raw.SQLITE_OK)
            {
                var error = Error(rc);
                _db?.Dispose();
                _db = null;
                throw error;
            }

            // The app's SQL writes some string literals in double quotes, which the system SQLite accepts.
            raw.sqlite3_db_config(_db, raw.SQLITE_DBCONFIG_DQS_DML, 1, out _);
        }

        public string DatabasePath { get; }

        public TimeSpan BusyTimeout
        {
            get { return _busyTimeout; }
            set
            {
                _busyTimeout = value;
                raw.sqlite3_busy_timeout(_db, (int)value.TotalMilliseconds);
            }
        }

        public bool IsInTransaction => raw.sqlite3_get_autocommit(_db) == 0;

        public TableMapping GetMapping(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            return Mappings.GetOrAdd(type, t => new TableMapping(t, createFlags));
        }

        public TableMapping GetMapping<T>(CreateFlags createFlags = CreateFlags.None)
        {
            return GetMapping(typeof(T), createFlags);
        }

        /// <summary>Creates the table, or adds the columns it lacks, then creates the indexes of [Indexed].</summary>
        public void CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
        {
            // Nothing is returned here, while sqlite-net's CreateTable returns a CreateTableResult
            // telling whether the table was created or migrated.
            var map = GetMapping(typeof(T), createFlags);
            var table = Quote(map.TableName);
            var existing = GetTableInfo(map.TableName);
            if (existing.Count == 0)
            {
                Execute($"create table if not exists {table} ({string.Join(", ", map.Columns.Select(Declaration))})");
            }
            else
            {
                foreach (var column in map.Columns.Where(c => !existing.Any(e => string.Equals(e.Name, c.Name, StringComparison.OrdinalIgnoreCase))))
                {
                    Execute($"alter table {table} add column {Declaration(column)}");
                }
            }

            var indexes = map.Columns
                .SelectMany(c => c.Indices.Select(i => (Column: c, Index: i)))
                .GroupBy(x => string.IsNullOrEmpty(x.Index.Name) ? map.TableName + "_" + x.Column.Name : x.Index.Name);
            foreach (var index in indexes)
            {
                var columns = string.Join(", ", index.OrderBy(x => x.Index.Order).Select(x => Quote(x.Column.Name)));
                var unique = index.Any(x => x.Index.Unique) ? "unique " : "";
                Execute($"create {unique}index if not exists {Quote(index.Key)} on {table} ({columns})");
            }
        }

        public List<ColumnInfo> GetTableInfo(string tableName)
        {
            return Query<ColumnInfo>($"pragma table_info({Quote(tableName)})");
        }

        public TableQuery<T> Table<T>()
        {
            return new TableQuery<T>(this);
        }

        public int Execute(string query, params object[] args)
        {
            return Execute(query, args, null);
        }

        /// <summary>The first column of the first row, or default(T) when there is no row or it is NULL.</summary>
        public T ExecuteScalar<T>(string query, params object[] args)
        {
            using (var stmt = Prepare(query, args))
            {
                var value = Step(stmt) ? ReadValue(stmt, 0, typeof(T)) : null;
                return value == null ? default(T) : (T)value;
            }
        }

        /// <summary>
        /// Rows as T: a single value per row for a scalar T, else objects of T's mapping filled from the result
        /// columns whose names match mapped columns.
        /// </summary>
        public List<T> Query<T>(string query, params object[] args)
        {
            var type = typeof(T);
            var result = new List<T>();
            using (var stmt = Prepare(query, args))
            {
                if (IsScalar(type))
                {
                    while (Step(stmt))
                    {
                        var value = ReadValue(stmt, 0, type);
                        result.Add(value == null ? default(T) : (T)value);
                    }

                    return result;
                }

                var map = GetMapping(type);
                var columns = new TableMapping.Column[raw.sqlite3_column_count(stmt)];
                for (var i = 0; i < columns.Length; i++)
                {
                    var column = map.FindColumn(raw.sqlite3_column_name(stmt, i).utf8_to_string());
                    columns[i] = columns.Contains(column) ? null : column;
                }

                while (Step(stmt))
                {
                    var obj = map.CreateInstance();
                    for (var i = 0; i < columns.Length; i++)
                    {
                        if (columns[i] == null)
                        {
                            continue;
                        }

                        var value = ReadValue(stmt, i, columns[i].ColumnType);
                        // NULL leaves a non-nullable value member at the row object's own value.
                        if (value != null || !columns[i].ColumnType.IsValueType || Nullable.GetUnderlyingType(columns[i].ColumnType) != null)
                        {
                            columns[i].SetValue(obj, value);
                        }
                    }

                    result.Add((T)obj);
                }
            }

            return result;
        }

        /// <summary>Same as Query (the statement is prepared per call).</summary>
        public List<T> PreparedQuery<T>(string query, params object[] args)
        {
            return Query<T>(query, args);
        }

        public T Find<T>(object pk)
        {
            var map = GetMapping(typeof(T));
            // A type without a primary key throws here; sqlite-net instead runs a plain select
            // with limit 1 and returns the table's first row.
            var key = map.PK ?? throw new NotSupportedException(map.TableName + " has no primary key");
            return Query<T>($"select * from {Quote(map.TableName)} where {Quote(key.Name)} = ? limit 1", pk).FirstOrDefault();
        }

        public int Insert(object obj)
        {
            return Insert(obj, "");
        }

        public int InsertOrReplace(object obj)
        {
            return Insert(obj, "or replace");
        }

        public int InsertAll(IEnumerable objects, bool runInTransaction = true)
        {
            return InsertAll(objects, "", runInTransaction);
        }

        /// <summary>Inserts each object with "insert {extra} into ..." (e.g. extra = "OR REPLACE").</summary>
        public int InsertAll(IEnumerable objects, string extra, bool runInTransaction = true)
        {
            var count = 0;
            Action insert = () =>
            {
                foreach (var obj in objects)
                {
                    count += Insert(obj, extra);
                }
            };

            if (runInTransaction)
            {
                RunInTransaction(insert);
            }
            else
            {
                insert();
            }

            return count;
        }

        /// <summary>Updates the row with the object's primary key; returns the number of rows changed.</summary>
        public int Update(object obj)
        {
            if (obj == null)
            {
                return 0;
            }

            var map = GetMapping(obj.GetType());
            var key = map.PK ?? throw new NotSupportedException("Cannot update " + map.TableName + ": it has no primary key");
            var columns = map.Columns.Where(c => c != key).ToArray();
            if (columns.Length == 0)
            {
                return 0;
            }

            var args = columns.Select(c => c.GetValue(obj)).Append(key.GetValue(obj)).ToArray();
            return Execute($"update {Quote(map.TableName)} set {string.Join(", ", columns.Select(c => Quote(c.Name) + " = ?"))} where {Quote(key.Name)} = ?", args, map);
        }

        public int UpdateAll(IEnumerable objects, bool runInTransaction = true)
        {
            var count = 0;
            Action update = () =>
            {
                foreach (var obj in objects)
                {
                    count += Update(obj);
                }
            };

            if (runInTransaction)
            {
                RunInTransaction(update);
            }
            else
            {
                update();
            }

            return count;
        }

        public int Delete(object obj)
        {
            var map = GetMapping(obj.GetType());
            var key = map.PK ?? throw new NotSupportedException("Cannot delete from " + map.TableName + ": it has no primary key");
            return Execute($"delete from {Quote(map.TableName)} where {Quote(key.Name)} = ?", new[] { key.GetValue(obj) }, map);
        }

        public void BeginTransaction()
        {
            Execute("begin transaction");
        }

        public void Commit()
        {
            // With no transaction open, SQLite rejects the commit and this throws an
            // SQLiteException, where sqlite-net's Commit does nothing.
            Execute("commit");
        }

        public void Rollback()
        {
            if (IsInTransaction)
            {
                Execute("rollback");
            }
        }

        /// <summary>Runs the action inside a savepoint (a transaction of its own when none is open), rolled back if it throws.</summary>
        public void RunInTransaction(Action action)
        {
            var name = "sp" + Interlocked.Increment(ref _savepoint);
            Execute("savepoint " + name);
            try
            {
                action();
                Execute("release " + name);
            }
            catch
            {
                try
                {
                    Execute("rollback to " + name);
                    Execute("release " + name);
                }
                catch (SQLiteException)
                {
                    // SQLite may already have rolled the transaction back.
                }

                throw;
            }
        }

        public void Close()
        {
            _db?.Dispose();
            _db = null;
        }

        public void Dispose()
        {
            Close();
        }

        internal static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        private int Insert(object obj, string extra)
        {
            if (obj == null)
            {
                return 0;
            }

            var map = GetMapping(obj.GetType());
            var replace = extra.IndexOf("replace", StringComparison.OrdinalIgnoreCase) >= 0;
            // An auto-increment key is left to SQLite, except when replacing a row by a key already set.
            var columns = map.Columns.Where(c => !c.IsAutoInc || (replace && Convert.ToInt64(c.GetValue(obj) ?? 0L) != 0)).ToArray();
            var table = Quote(map.TableName);
            var count = columns.Length == 0
                ? Execute($"insert {extra} into {table} default values", null, map)
                : Execute($"insert {extra} into {table} ({string.Join(", ", columns.Select(c => Quote(c.Name)))}) values ({string.Join(", ", columns.Select(c => "?"))})",
                    columns.Select(c => c.GetValue(obj)).ToArray(), map);
            var key = map.PK;
            if (count > 0 && key != null && key.IsAutoInc && !columns.Contains(key))
            {
                var keyType = Nullable.GetUnderlyingType(key.ColumnType) ?? key.ColumnType;
                key.SetValue(obj, Convert.ChangeType(raw.sqlite3_last_insert_rowid(_db), keyType));
            }

            return count;
        }

        /// <summary>Runs one statement; <paramref name="map"/> (the written object's) names the column of a unique violation.</summary>
        private int Execute(string query, object[] args, TableMapping map)
        {
            using (var stmt = Prepare(query, args))
            {
                while (Step(stmt, map))
                {
                }
            }

            return raw.sqlite3_changes(_db);
        }

        private sqlite3_stmt Prepare(string query, object[] args)
        {
            if (_db == null)
            {
                throw new ObjectDisposedException(nameof(SQLiteConnection));
            }

            var rc = raw.sqlite3_prepare_v2(_db, query, out var stmt);
            if (rc != raw.SQLITE_OK)
            {
                stmt?.Dispose();
                throw Error(rc);
            }

            // Values past the statement's own parameters are left out, as sqlite-net leaves unchecked what binding them returns.
            for (var i = 0; args != null && i < args.Length && i < raw.sqlite3_bind_parameter_count(stmt); i++)
            {
                Bind(stmt, i + 1, args[i]);
            }

            return stmt;
        }

        /// <summary>True when a row is ready, false when the statement is done.</summary>
        private bool Step(sqlite3_stmt stmt, TableMapping map = null)
        {
            var rc = raw.sqlite3_step(stmt);
            if (rc == raw.SQLITE_ROW)
            {
                return true;
            }

            if (rc == raw.SQLITE_DONE)
            {
                return false;
            }

            throw Error(rc, map);
        }

        private SQLiteException Error(int rc, TableMapping map = null)
        {
            var message = _db == null ? "cannot open database" : raw.sqlite3_errmsg(_db).utf8_to_string();
            var extended = _db == null ? rc : raw.sqlite3_extended_errcode(_db);
            // A failed NOT NULL constraint falls through to a plain SQLiteException, where
            // sqlite-net throws its NotNullConstraintViolationException.
            if (extended == raw.SQLITE_CONSTRAINT_UNIQUE || extended == raw.SQLITE_CONSTRAINT_PRIMARYKEY)
            {
                return new UniqueConstraintViolationException((SQLite3.ExtendedResult)extended, message, ViolatedColumn(message, map));
            }

            return new SQLiteException((SQLite3.Result)(rc & 0xff), (SQLite3.ExtendedResult)extended, message);
        }

        /// <summary>The mapped column named first in "UNIQUE constraint failed: table.column[, ...]".</summary>
        private static TableMapping.Column ViolatedColumn(string message, TableMapping map)
        {
            var start = message.IndexOf(": ", StringComparison.Ordinal);
            var name = start < 0 ? new string[0] : message.Substring(start + 2).Split(',')[0].Trim().Split('.');
            if (name.Length != 2)
            {
                return null;
            }

            return new[] { map }.Concat(Mappings.Values)
                .Where(m => m != null && string.Equals(m.TableName, name[0], StringComparison.OrdinalIgnoreCase))
                .Select(m => m.FindColumn(name[1]))
                .FirstOrDefault(c => c != null);
        }

        private static void Bind(sqlite3_stmt stmt, int index, object value)
        {
            int rc;
            if (value == null)
            {
                rc = raw.sqlite3_bind_null(stmt, index);
            }
            else if (value is string s)
            {
                rc = raw.sqlite3_bind_text(stmt, index, s);
            }
            else if (value is byte[] bytes)
            {
                rc = raw.sqlite3_bind_blob(stmt, index, bytes);
            }
            else if (value is DateTimeOffset dateTimeOffset)
            {
                rc = raw.sqlite3_bind_int64(stmt, index, dateTimeOffset.UtcTicks);
            }
            else if (value is TimeSpan timeSpan)
            {
                rc = raw.sqlite3_bind_int64(stmt, index, timeSpan.Ticks);
            }
            else if (value is Guid guid)
            {
                rc = raw.sqlite3_bind_text(stmt, index, guid.ToString());
            }
            else
            {
                switch (Type.GetTypeCode(value.GetType()))
                {
                    case TypeCode.Boolean:
                        rc = raw.sqlite3_bind_int64(stmt, index, (bool)value ? 1 : 0);
                        break;
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        rc = raw.sqlite3_bind_int64(stmt, index, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        rc = raw.sqlite3_bind_double(stmt, index, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                        break;
                    case TypeCode.DateTime:
                        rc = raw.sqlite3_bind_int64(stmt, index, ((DateTime)value).Ticks);
                        break;
                    default:
                        throw new NotSupportedException("Cannot store a " + value.GetType().FullName + " in SQLite");
                }
            }

            if (rc != raw.SQLITE_OK)
            {
                throw new SQLiteException((SQLite3.Result)rc, (SQLite3.ExtendedResult)rc, "bind of parameter " + index + " failed");
            }
        }

        /// <summary>The column value as <paramref name="type"/> (boxed; null for NULL).</summary>
        private static object ReadValue(sqlite3_stmt stmt, int index, Type type)
        {
            var columnType = raw.sqlite3_column_type(stmt, index);
            if (columnType == raw.SQLITE_NULL)
            {
                return null;
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return raw.sqlite3_column_text(stmt, index).utf8_to_string();
            }

            if (type.IsEnum)
            {
                return columnType == raw.SQLITE_TEXT
                    ? Enum.Parse(type, raw.sqlite3_column_text(stmt, index).utf8_to_string(), true)
                    : Enum.ToObject(type, raw.sqlite3_column_int64(stmt, index));
            }

            if (type == typeof(DateTimeOffset))
            {
                return new DateTimeOffset(raw.sqlite3_column_int64(stmt, index), TimeSpan.Zero);
            }

            if (type == typeof(TimeSpan))
            {
                return new TimeSpan(raw.sqlite3_column_int64(stmt, index));
            }

            if (type == typeof(Guid))
            {
                return Guid.Parse(raw.sqlite3_column_text(stmt, index).utf8_to_string());
            }

            if (type == typeof(byte[]))
            {
                return raw.sqlite3_column_blob(stmt, index).ToArray();
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return raw.sqlite3_column_int64(stmt, index) != 0;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return Convert.ChangeType(raw.sqlite3_column_int64(stmt, index), type, CultureInfo.InvariantCulture);
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return Convert.ChangeType(raw.sqlite3_column_double(stmt, index), type, CultureInfo.InvariantCulture);
                case TypeCode.DateTime:
                    return new DateTime(raw.sqlite3_column_int64(stmt, index));
            }

            if (type == typeof(object))
            {
                switch (columnType)
                {
                    case raw.SQLITE_INTEGER:
                        return raw.sqlite3_column_int64(stmt, index);
                    case raw.SQLITE_FLOAT:
                        return raw.sqlite3_column_double(stmt, index);
                    case raw.SQLITE_TEXT:
                        return raw.sqlite3_column_text(stmt, index).utf8_to_string();
                    default:
                        return raw.sqlite3_column_blob(stmt, index).ToArray();
                }
            }

            throw new NotSupportedException("Cannot read a " + type.FullName + " from SQLite");
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static string Declaration(TableMapping.Column column)
        {
            var declaration = Quote(column.Name) + " " + SqlType(column.ColumnType);
            if (column.IsPK)
            {
                declaration += column.IsAutoInc ? " primary key autoincrement not null" : " primary key not null";
            }

            if (column.DefaultValue != null)
            {
                // A DDL default cannot be a parameter; the value comes from the type's [Default].
                declaration += " default " + (column.DefaultValue is string text
                    ? "'" + text.Replace("'", "''") + "'"
                    : column.DefaultValue is bool flag ? (flag ? "1" : "0")
                    : Convert.ToString(column.DefaultValue is Enum ? Convert.ToInt64(column.DefaultValue) : column.DefaultValue, CultureInfo.InvariantCulture));
            }

            return declaration;
        }

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(Guid))
            {
                return "varchar";
            }

            if (type == typeof(DateTimeOffset) || type == typeof(DateTime) || type == typeof(TimeSpan))
            {
                return "bigint";
            }

            if (type == typeof(byte[]))
            {
                return "blob";
            }

            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return "float";
            }

            if (type.IsEnum || type.IsPrimitive)
            {
                return "integer";
            }

            throw new NotSupportedException("No SQLite column type for " + type.FullName);
        }

        /// <summary>
        /// Only the name column of table_info is mapped; sqlite-net's ColumnInfo also reads
        /// notnull.
        /// </summary>
        public class ColumnInfo
        {
            [Column("name")]
            public string Name { get; set; }
        }
    }
}
