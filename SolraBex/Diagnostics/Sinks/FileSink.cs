/*
 * Appends each formatted event to one file and flushes after every event, under a lock so that
 * concurrent Emit calls don't interleave. After each write, the stream length is compared with the
 * limit. The first time the limit is reached the callback runs, and later events are still written
 * to the same file. Dispose closes the writer under the same lock.
 */
using System;
using System.IO;
using System.Text;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Appends formatted events to one file, flushing after each. Once the file reaches the size
    /// limit the callback runs (once), so the owner can roll to a new file.
    /// </summary>
    public sealed class FileSink : ILogEventSink, IDisposable
    {
        private readonly ITextFormatter _textFormatter;
        private readonly long? _fileSizeLimitBytes;
        private readonly Action _fileSizeLimitExceededCallBack;
        private readonly StreamWriter _output;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Set when the callback runs, so it fires only once for this file.
        /// </summary>
        private bool _limitReported;

        public FileSink(string path, ITextFormatter textFormatter, long? fileSizeLimitBytes, Encoding encoding = null,
            Action fileSizeLimitExceededCallBack = null)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            // A null limit passes this check and also never triggers the callback, because
            // comparing a length with null is false.
            if (fileSizeLimitBytes < 0) throw new ArgumentException("Negative value provided; file size limit must be non-negative.", nameof(fileSizeLimitBytes));

            _textFormatter = textFormatter ?? throw new ArgumentNullException(nameof(textFormatter));
            _fileSizeLimitBytes = fileSizeLimitBytes;
            _fileSizeLimitExceededCallBack = fileSizeLimitExceededCallBack;

            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Append creates a missing file and continues an existing one; FileShare.Read lets
            // others open it for reading meanwhile.
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
            _output = new StreamWriter(stream, encoding ?? Constants.UTF8NoBOM);
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));

            lock (_syncRoot)
            {
                _textFormatter.Format(logEvent, _output);
                // Flushing first makes BaseStream.Length include what was just formatted.
                _output.Flush();

                // With a limit of 1000 and a file at 980 bytes, a 40-byte event brings it to 1020
                // and fires the callback; a limit of 0 fires it on the first event.
                if (!_limitReported && _output.BaseStream.Length >= _fileSizeLimitBytes)
                {
                    _limitReported = true;
                    _fileSizeLimitExceededCallBack?.Invoke();
                }
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _output.Dispose();
            }
        }
    }
}
