/*
 * Writes each crash report log event to its own file in a fixed directory and ignores every other
 * kind of Serilog event. Files are named from the report's events hash plus a counter. Before each
 * write, the sink scans for earlier files with the same hash, takes the highest counter among them
 * and deletes them all. It then writes the report under the next counter, so one file per hash is
 * normally left, and its counter tells how many times that crash has occurred. One lock covers the
 * scan, delete and write for each event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Amazon.CloudDrive;
using Serilog;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Constants = Amazon.CloudDrive.Constants;

namespace Amazon.Diagnostics.Spectator
{
    [ExcludeFromCodeCoverage]
    public class CrashReportSink : ILogEventSink
    {
        /// <summary>
        /// Together with the extension, this forms names such as appcrash-{hash}-{index}.crash, and
        /// the same pieces are reused as the search pattern and the parse prefix.
        /// </summary>
        public const string CrashPrefix = "appcrash-";
        public const string CrashExtension = ".crash";

        /// <summary>
        /// Guards the directory scan, the deletes and the file write, so two crash events with the
        /// same hash cannot pick the same counter.
        /// </summary>
        readonly object _syncRoot;
        readonly string _path;
        readonly ITextFormatter _textFormatter;

        public CrashReportSink(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            _syncRoot = new object();
            // Throws if the path does not exist at all, so the directory must already exist when
            // the sink is built, even though Emit can recreate it later.
            var directoryAttributes = File.GetAttributes(path);
            if (!directoryAttributes.HasFlag(FileAttributes.Directory))
                throw new ArgumentException($"'{path}' is not a directory.", nameof(path));
            // Only the rendered message and a newline are written; no timestamp or level goes into
            // the crash file.
            _textFormatter = new MessageTemplateTextFormatter("{Message}{NewLine}");
            _path = path;
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));
            // Plain log events pass through silently, so this sink can share a logger with
            // ordinary sinks.
            if (!(logEvent is CrashReportEvent crashReport)) return;
            lock (_syncRoot)
            {
                // If creation fails here, the error only reaches SelfLog, and the File.Open below
                // then throws instead.
                EnsurePathExists();
                var hash = crashReport.EventsHash;
                var crashLogIndex = GetCrashDuplicateCount(hash);
                // The counter is stored on the event before formatting, so it is present on the
                // event while the message is rendered.
                logEvent.AddOrUpdateProperty(new LogEventProperty("CrashDuplicateCount",
                    new ScalarValue(crashLogIndex.ToString())));
                var fileName = GetFileName(hash, crashLogIndex.ToString());
                var fullPath = Path.Combine(_path, fileName);
                // Append mode is used, but the older files for this hash were just deleted and the
                // counter is new, so the file normally starts empty. FileShare.Read lets other
                // handles read the file while it is open for writing.
                var stream = File.Open(fullPath, FileMode.Append, FileAccess.Write, FileShare.Read);
                // Disposing the writer also closes the underlying stream opened above.
                using (var streamWriter = new StreamWriter(stream, Constants.UTF8NoBOM))
                {
                    _textFormatter.Format(crashReport, streamWriter);
                    streamWriter.Flush();
                }
            }
        }

        private static string GetFileName(string hash, string index) => $"{CrashPrefix}{hash}-{index}{CrashExtension}";

        private IList<string> GetExistingLogFiles(string hash)
        {
            try
            {
                // The "*" index turns the file name into a wildcard pattern that matches every
                // counter for this hash.
                return Directory.GetFiles(_path, GetFileName(hash, "*"))
                    .Select(Path.GetFileName).ToList();
            }
            catch (DirectoryNotFoundException)
            {
                // A missing directory counts as no earlier crashes, which leads to a counter of 1.
                return new List<string>();
            }
        }

        private int GetCrashDuplicateCount(string hash)
        {
            // Re-entering the lock Emit already holds is allowed because C# locks are reentrant.
            lock (_syncRoot)
            {
                var prefix = $"{CrashPrefix}{hash}-";
                var suffix = $"{CrashExtension}";
                var crashLogFileNames = GetExistingLogFiles(hash);
                // Stripping the prefix and extension leaves only the counter text. For example,
                // appcrash-ab12-4.crash yields "4".
                var existingSuffixes = crashLogFileNames.Select(x => x.Replace(prefix, "").Replace(suffix, ""));
                var maxIndex = 0;
                foreach (var existingSuffix in existingSuffixes)
                {
                    // Suffixes that are not integers are skipped for the maximum, yet their files
                    // are still deleted below.
                    if (int.TryParse(existingSuffix, out var index))
                    {
                        maxIndex = Math.Max(maxIndex, index);
                    }
                }

                foreach (var crashLogFileName in crashLogFileNames)
                {
                    try
                    {
                        // Every matched file is removed, whatever its counter, so only the file
                        // about to be written remains. A failed delete leaves the old file in
                        // place, and a later scan will still see it.
                        File.Delete(Path.Combine(_path, crashLogFileName));
                    }
                    catch (Exception)
                    {
                        // nothing to be done here
                    }
                }

                // With files at counters 2 and 3, maxIndex is 3 and the new file gets 4. With no
                // files, it gets 1.
                maxIndex++;
                return maxIndex;
            }
        }

        private void EnsurePathExists()
        {
            try
            {
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
            }
            catch (Exception ex)
            {
                SelfLog.WriteLine("Failed to create directory {0}: {1}", _path, ex);
            }
        }

    }
}
