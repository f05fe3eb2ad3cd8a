// Stand-in for the Backtrace crash-report client (the library is not served by the package registry).
// There is no crash service here: SendAsync writes each report as a JSON file into the database folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Backtrace.Base;
using Backtrace.Interfaces;
using Backtrace.Model;
using Backtrace.Model.Database;
using Backtrace.Types;

namespace Backtrace.Interfaces
{
    public interface IBacktraceClient
    {
        Task SendAsync(BacktraceReport report);
    }
}

namespace Backtrace.Base
{
    public abstract class BacktraceBase
    {
        protected BacktraceBase(BacktraceClientConfiguration configuration, BacktraceDatabase database)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public BacktraceClientConfiguration Configuration { get; }
        public BacktraceDatabase Database { get; }
        /// <summary>
        /// This stub only stores the value and never writes a minidump, whereas the Backtrace
        /// library uses it to choose the minidump it attaches to a report.
        /// </summary>
        public MiniDumpType MiniDumpType { get; set; }
    }
}

namespace Backtrace
{
    public class BacktraceDatabase
    {
        public BacktraceDatabase(BacktraceDatabaseSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public BacktraceDatabaseSettings Settings { get; }

        internal void Add(BacktraceReport report)
        {
            var folder = Settings.DatabasePath;
            Directory.CreateDirectory(folder);
            var record = new Dictionary<string, object>
            {
                ["uuid"] = report.Uuid.ToString(),
                ["timestamp"] = report.Timestamp.ToString("o"),
                ["exceptionType"] = report.Exception?.GetType().FullName,
                ["message"] = report.Exception?.Message,
                ["exception"] = report.Exception?.ToString(),
                ["attributes"] = report.Attributes.ToDictionary(a => a.Key, a => Convert.ToString(a.Value)),
                ["factor"] = report.Factor,
                ["fingerprint"] = report.Fingerprint,
            };
            lock (this)
            {
                if (Settings.MaxRecordCount > 0)
                {
                    var old = new DirectoryInfo(folder).GetFiles("*.json").OrderBy(f => f.LastWriteTimeUtc).ToList();
                    foreach (var file in old.Take(old.Count - Settings.MaxRecordCount + 1))
                    {
                        file.Delete();
                    }
                }
                var json = JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
                File.WriteAllText(Path.Combine(folder, report.Uuid + ".json"), json);
            }
        }
    }

    public class BacktraceClient : BacktraceBase, IBacktraceClient
    {
        public BacktraceClient(BacktraceClientConfiguration configuration, BacktraceDatabase database)
            : base(configuration, database)
        {
        }

        /// <summary>
        /// Returns a plain Task, unlike the library's SendAsync, which gives a
        /// Task&lt;BacktraceResult&gt;; Configuration is never read here.
        /// </summary>
        public Task SendAsync(BacktraceReport report)
        {
            if (report == null) throw new ArgumentNullException(nameof(report));
            return Task.Run(() => Database.Add(report));
        }
    }
}
