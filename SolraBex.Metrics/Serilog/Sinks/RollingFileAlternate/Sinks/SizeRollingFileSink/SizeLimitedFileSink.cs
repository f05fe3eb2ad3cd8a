using System;
using System.IO;
using System.Linq;
using System.Text;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Sinks.RollingFileAlternate.Sinks.SizeRollingFileSink {
    /// <summary>
    /// Appends metric entries to one batch file. Each entry is the event's message template text
    /// (the entry JSON) on its own line, entries after the first led by a comma, so the uploader
    /// can paste the file inside a JSON array as it is.
    /// </summary>
    internal class SizeLimitedFileSink : ILogEventSink, IDisposable {
        readonly StreamWriter _writer;
        readonly object _syncRoot = new();
        int _entryCount;
        bool _disposed;

        public SizeLimitedFileSink(string logDirectory, SizeLimitedLogFileDescription logFileDescription, Encoding encoding = null) {
            LogFileDescription = logFileDescription ?? throw new ArgumentNullException(nameof(logFileDescription));
            encoding ??= new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

            Directory.CreateDirectory(logDirectory);
            var path = Path.Combine(logDirectory, logFileDescription.FileName);

            // A file resumed after a restart keeps counting from the entries already in it.
            if (File.Exists(path)) {
                _entryCount = File.ReadLines(path, encoding).Count(line => line.Length > 0);
            }

            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete);
            _writer = new StreamWriter(stream, encoding);
        }

        public SizeLimitedLogFileDescription LogFileDescription { get; }

        public bool SizeLimitReached {
            get {
                lock (_syncRoot) {
                    return !_disposed && _writer.BaseStream.Length >= LogFileDescription.SizeLimitBytes;
                }
            }
        }

        public bool MetricEntryLimitReached {
            get {
                lock (_syncRoot) {
                    return _entryCount >= LogFileDescription.MetricEntryLimit;
                }
            }
        }

        public void Emit(LogEvent logEvent) {
            if (logEvent == null) {
                throw new ArgumentNullException(nameof(logEvent));
            }

            lock (_syncRoot) {
                if (_disposed) {
                    throw new ObjectDisposedException(nameof(SizeLimitedFileSink));
                }

                if (_entryCount > 0) {
                    _writer.Write(',');
                }

                _writer.Write(logEvent.MessageTemplate.Text);
                _writer.Write('\n');
                _writer.Flush();
                _entryCount++;
            }
        }

        public void Dispose() {
            lock (_syncRoot) {
                if (_disposed) {
                    return;
                }

                _disposed = true;
                _writer.Dispose();
            }
        }
    }
}
