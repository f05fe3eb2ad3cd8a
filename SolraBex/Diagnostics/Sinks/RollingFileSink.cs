/*
 * Writes log events of one event type to a file whose name comes from a path template. A new file
 * is opened a day after the event that opened the current one, on the event after the size-limit
 * callback fires, or before existing logs are handed off for processing. Emit, the roll methods
 * and OpenFile share the current sink, its path and the next checkpoint under one lock, and every
 * successful open runs a retention pass that prunes older matching files. SendLogsForProcessing
 * lists the matching files, rolls to a new file and passes the list to the overridable
 * ProcessFilesAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NullGuard;
using Serilog;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    [ExcludeFromCodeCoverage]
    public abstract class RollingFileSink<T> : IRollingFileSink where T : LogEvent
    {
        private readonly TemplatedPathRoller _roller;
        private readonly ITextFormatter _textFormatter;
        private readonly long? _fileSizeLimitBytes;
        private readonly Encoding _encoding;
        private readonly int? _retainedFileCountLimit;
        /// <summary>
        /// Guards the file fields; RollFile, CloseFile and OpenFile take it again when called from
        /// Emit, which works because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object _syncRoot = new object();

        private FileSink _currentFile;
        private string _currentFilePath;
        private bool _isCurrentlyProcessing;
        private bool _isDisposed;
        /// <summary>
        /// Null before the first open and after a close; after an open it is one day past the
        /// timestamp that caused the open.
        /// </summary>
        private DateTimeOffset? _nextCheckpoint;

        protected RollingFileSink(
            [AllowNull] string pathFormat,
            [AllowNull] ITextFormatter textFormatter,
            long? fileSizeLimitBytes,
            int? retainedFileCountLimit,
            Encoding encoding = null)
        {
            // Lifted comparisons are false for null, so a null limit means no limit and skips the
            // check; a size limit of 0 passes, but a count of 0 is rejected.
            if (fileSizeLimitBytes < 0) throw new ArgumentException("Negative value provided; file size limit must be non-negative.", nameof(fileSizeLimitBytes));
            if (retainedFileCountLimit < 1) throw new ArgumentException("Zero or negative value provided; retained file count limit must be at least 1", nameof(retainedFileCountLimit));

            _roller = new TemplatedPathRoller(pathFormat);
            _textFormatter = textFormatter;
            _fileSizeLimitBytes = fileSizeLimitBytes;
            _retainedFileCountLimit = retainedFileCountLimit;
            _encoding = encoding ?? Constants.UTF8NoBOM;
        }

        public virtual void Dispose()
        {
            lock (_syncRoot)
            {
                if (_currentFile == null)
                    return;

                CloseFile();
                _isDisposed = true;
            }
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));
            // Events that are not a T are dropped without error.
            if (!(logEvent is T)) return;

            lock (_syncRoot)
            {
                if (_isDisposed) throw new ObjectDisposedException("The rolling file has been disposed.");

                var now = logEvent.Timestamp;

                // The first event opens or resumes a file; later events roll once their timestamp
                // reaches the checkpoint, e.g. a file opened by a 09:00 event on day 1 rolls on
                // the first event at or after 09:00 on day 2.
                if (!_nextCheckpoint.HasValue && _currentFile == null)
                    OpenFile(now);
                else if (now >= _nextCheckpoint)
                    RollFile(now);

                // _currentFile stays null when OpenFile gave up (three locked attempts or a full
                // disk), and then the event is not written.
                _currentFile?.Emit(logEvent);
            }
        }

        public virtual Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches)
        {
            if (potentialMatches == null) throw new ArgumentNullException(nameof(potentialMatches));

            // The base implementation only checks the argument and reports success without
            // touching the files.
            return Task.FromResult(true);
        }

        protected void RollFile(DateTimeOffset now)
        {
            lock (_syncRoot)
            {
                CloseFile();
                OpenFile(now, true);
            }
        }

        protected void RollFileOnNextEmit()
        {
            lock (_syncRoot)
            {
                // Moving the checkpoint back one day puts it at the time the current file was
                // opened, so the next event's timestamp reaches it and Emit rolls; with no
                // checkpoint, one day before now is used.
                _nextCheckpoint = _nextCheckpoint?.AddDays(-1) ?? DateTimeOffset.UtcNow.AddDays(-1);
            }
        }

        private void CloseFile()
        {
            lock (_syncRoot)
            {
                if (_currentFile != null)
                {
                    _currentFile.Dispose();
                    _currentFile = null;
                    // Clearing the checkpoint along with the sink lets Emit's first branch open a
                    // file on the next event.
                    _nextCheckpoint = null;
                }
            }
        }

        public async Task<bool> SendLogsForProcessing()
        {
            // A call made while an earlier one is still awaiting ProcessFilesAsync returns true
            // immediately instead of handing off the files again.
            if (_isCurrentlyProcessing)
            {
                return true;
            }

            var existingLogList = GetExistingLogFiles();
            if (existingLogList.Count > 0)
            {
                // Rolling closes the file being written and starts a new one before the list,
                // gathered just before the roll, is handed off.
                RollFile(DateTimeOffset.UtcNow);
                try
                {
                    _isCurrentlyProcessing = true;
                    return await ProcessFilesAsync(existingLogList).ConfigureAwait(continueOnCapturedContext: false);
                }
                finally
                {
                    // Cleared in finally so a throwing ProcessFilesAsync does not make later calls
                    // skip.
                    _isCurrentlyProcessing = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Execute cleanup logic after processingLogFile seemed to fail and logFile
        /// falls outside retention policy. Default cleanup is to delete the file.
        /// </summary>
        protected virtual void ApplyOutsideRetentionPolicy(string path)
        {
            File.Delete(path);
        }

        protected virtual FileSink CreateNewFileSink([AllowNull] string path, [AllowNull] ITextFormatter textFormatter, long? fileSizeLimitBytes,
            [AllowNull] Encoding encoding = null, [AllowNull] Action fileSizeLimitExceededCallBack = null)
        {
            return new FileSink(path, textFormatter, fileSizeLimitBytes, encoding, fileSizeLimitExceededCallBack);
        }

        private IList<string> GetExistingLogFiles()
        {
            try
            {
                // Full paths let ApplyRetentionPolicy match the list against the full path of the
                // current file; a missing log directory yields an empty list.
                return Directory.GetFiles(_roller.LogFileDirectory, _roller.DirectorySearchPattern).Select(Path.GetFullPath).ToList();
            }
            catch (DirectoryNotFoundException)
            {
                return new List<string>(0);
            }
        }

        private void OpenFile(DateTimeOffset now, bool forceNew = false)
        {
            lock (_syncRoot)
            {
                // Set before any attempt, so the checkpoint stays set even when no file ends up
                // open.
                _nextCheckpoint = now.AddDays(1);

                var existingFiles = GetExistingLogFiles();
                // Picks the newest matching file from the event's calendar date, highest sequence
                // first, so an open without forceNew continues that file.
                var mostRecentPrefix = _roller.SelectMatches(existingFiles)
                    .Where(m => m.Timestamp.Date == now.Date)
                    .OrderByDescending(m => m.Timestamp)
                    .ThenByDescending(m => m.SequenceNumber)
                    .FirstOrDefault();

                var minTimestamp = mostRecentPrefix?.Timestamp ?? now;
                var maxSequence = mostRecentPrefix?.SequenceNumber ?? 0;

                // A roll ignores existing files and starts from the event time with sequence 0.
                if (forceNew)
                {
                    minTimestamp = now;
                    maxSequence = 0;
                }

                // Passed to the sink as its size-limit callback; it only moves the checkpoint, so
                // the switch happens on the following Emit.
                void onFileSizeLimitReached()
                {
                    RollFileOnNextEmit();
                }

                // Up to three paths are tried: a locked file bumps the sequence (0 locked, then 1,
                // then 2), a full disk returns with no open file, and any other IOException
                // propagates.
                for (var attempts = 0; attempts < 3; attempts++)
                {
                    _roller.GetLogFilePath(minTimestamp, maxSequence, out _currentFilePath);

                    try
                    {
                        _currentFile = CreateNewFileSink(_currentFilePath, _textFormatter, _fileSizeLimitBytes, _encoding, onFileSizeLimitReached);
                    }
                    catch (IOException ex)
                    {
                        if (IsFileLocked(ex))
                        {
                            SelfLog.WriteLine("Rolling file target {0} was locked, attempting to open next in sequence (attempt {1})", _currentFilePath, attempts + 1);
                            maxSequence++;
                            continue;
                        }
                        if (IsDiskFull(ex))
                        {
                            return;
                        }

                        throw;
                    }

                    // Pruning runs only after a sink was created, so the newly opened file is
                    // known and excluded.
                    ApplyRetentionPolicy();
                    return;
                }
            }
        }

        private void ApplyRetentionPolicy()
        {
            if (!_retainedFileCountLimit.HasValue) return;

            var existingFiles = GetExistingLogFiles();
            var currentFile = Path.GetFullPath(_currentFilePath);

            if (existingFiles.Contains(currentFile))
                existingFiles.Remove(currentFile);

            // Newest first, the first limit − 1 matches are kept because the current file counts
            // toward the limit; e.g. a limit of 3 with five other matches keeps the two newest and
            // passes three to ApplyOutsideRetentionPolicy.
            var obsolete = _roller.SelectMatches(existingFiles)
                .OrderByDescending(m => m.Timestamp)
                .ThenByDescending(m => m.SequenceNumber)
                .Skip(_retainedFileCountLimit.Value - 1)
                .Select(x => x.Path)
                .ToList();

            foreach (var obsoletePath in obsolete)
            {
                try
                {
                    ApplyOutsideRetentionPolicy(obsoletePath);
                }
                catch (Exception ex)
                {
                    // A failure on one file is written to SelfLog and the remaining files are
                    // still handled.
                    SelfLog.WriteLine("Error {0} while removing obsolete file {1}", ex, obsoletePath);
                }
            }
        }

        private static bool IsFileLocked(Exception ex)
        {
            // Only the low 16 bits of HResult are compared with the fixed codes.
            int errorCode = ex.HResult & 0xFFFF;
            return errorCode == 32 || errorCode == 33;
        }

        private static bool IsDiskFull(Exception ex)
        {
            int errorCode = ex.HResult & 0xFFFF;
            return errorCode == 39 || errorCode == 112;
        }
    }
}
