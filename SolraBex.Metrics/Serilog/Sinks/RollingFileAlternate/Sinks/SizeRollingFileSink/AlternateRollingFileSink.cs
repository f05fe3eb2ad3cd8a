/*
 * Serilog sink that writes events into a chain of metric batch files. It rolls to the next file
 * when the current one reaches its size or entry limit or has been open too long, and applies the
 * retention policy at each roll. Separately, a timer subscription starts a background pass that
 * uploads every batch file except the one being written. Emit and Dispose share a lock, while the
 * upload pass runs on the thread pool and a flag keeps passes from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Amazon.Client.Metrics;
using Amazon.Client.Metrics.Uploader;
using Amazon.Client.Metrics.Util;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;

namespace Serilog.Sinks.RollingFileAlternate.Sinks.SizeRollingFileSink {
    public class AlternateRollingFileSink : ILogEventSink, IDisposable {
        /// <summary>
        /// The name reported in ObjectDisposedException is SizeLimitedFileSink's type name.
        /// </summary>
        static readonly string ThisObjectName = typeof(SizeLimitedFileSink).Name;

        readonly long _fileSizeLimitBytes;
        readonly int _metricEntryLimit;
        readonly Encoding _encoding;
        readonly IRetentionPolicy _retentionPolicy;
        readonly string _logDirectory;
        readonly int _fileOpenTimeInMinutes;
        readonly IMetricBatchUploader _metricBatchUploader;
        readonly IFeedbackProvider _feedbackProvider;
        readonly IDisposable _timerSubscription;

        SizeLimitedFileSink? _currentSink;
        bool _disposed;
        bool _isCurrentlyProcessing;
        readonly Object _syncRoot = new();

        internal AlternateRollingFileSink(
            string logDirectory,
            IMetricsClientConfiguration metricsClientConfiguration,
            IRetentionPolicy retentionPolicy,
            IMetricBatchUploader metricBatchUploader,
            TickTockTimer timer,
            IFeedbackProvider feedbackProvider,
            Encoding? encoding = null) {
            _fileSizeLimitBytes = metricsClientConfiguration.MaxMetricBatchFileSizeInBytes;
            _fileOpenTimeInMinutes = metricsClientConfiguration.MaxMetricBatchOpenTimeInMinutes;
            _metricEntryLimit = metricsClientConfiguration.MaxMetricEntriesPerBatch;
            _encoding = encoding!;
            _logDirectory = logDirectory;
            _retentionPolicy = retentionPolicy;
            // At construction, the log directory is created if it is missing, before the first
            // sink is opened.
            _currentSink = GetLatestSink();
            _metricBatchUploader = metricBatchUploader;
            _feedbackProvider = feedbackProvider;

            // Uploads are attempted at most once per configured upload interval, which is re-read
            // on each tick, and no more often than the timer ticks.
            _timerSubscription = timer.TickEvery(
                () => TimeSpan.FromSeconds(metricsClientConfiguration.MinMetricBatchUploadIntervalInSeconds),
                _ => { TimerTick(); });
        }

        internal SizeLimitedLogFileDescription CurrentLogFile => _currentSink!.LogFileDescription;

        public void Emit(LogEvent logEvent) {
            if (logEvent == null) {
                throw new ArgumentNullException(nameof(logEvent));
            }

            lock (_syncRoot) {
                if (_disposed) {
                    throw new ObjectDisposedException(ThisObjectName, "The rolling file sink has been disposed");
                }

                // Age is measured from the file's Created time; for example, with a 10-minute
                // limit, a file created at 12:00 rolls on the first event at or after 12:10.
                var minutesOpen = (DateTimeOffset.Now - _currentSink!.LogFileDescription.LogFileInfo.Created);
                var sinkTimeLimitReached = minutesOpen.TotalMinutes >= _fileOpenTimeInMinutes;

                // The roll check happens before writing, so the event that triggers it goes into
                // the new file.
                if (_currentSink.SizeLimitReached || _currentSink.MetricEntryLimitReached || sinkTimeLimitReached) {
                    _currentSink = NextSizeLimitedFileSink();
                }

                _currentSink?.Emit(logEvent);
            }
        }

        SizeLimitedFileSink GetLatestSink() {
            EnsureDirectoryCreated(_logDirectory);

            SizeLimitedLogFileInfo latestFile = SizeLimitedLogFileInfo.GetLatestOrNew(DateTimeOffset.Now, _logDirectory);

            return new SizeLimitedFileSink(_logDirectory,
                new SizeLimitedLogFileDescription(latestFile, _fileSizeLimitBytes, _metricEntryLimit), _encoding);
        }

        SizeLimitedFileSink NextSizeLimitedFileSink() {
            // The next description is derived from the current one, so it is taken before the
            // current sink is disposed.
            SizeLimitedLogFileDescription nextLogFile = _currentSink!.LogFileDescription.Next();

            // Retention runs while Emit holds the lock, so writers wait for its deletions.
            _retentionPolicy.ApplyPolicy();

            _currentSink.Dispose();

            return new SizeLimitedFileSink(_logDirectory, nextLogFile, _encoding);
        }

        static void EnsureDirectoryCreated(string path) {
            Directory.CreateDirectory(path);
        }

        void TimerTick() {
            // Skips the tick if an earlier upload pass has not finished; the continuation clears
            // the flag whether or not the pass failed.
            if (_isCurrentlyProcessing) {
                return;
            }

            _isCurrentlyProcessing = true;

            Task.Run(ProcessMetricBatches).ContinueWith(t => {
                if (t.IsFaulted || t.Exception != null) {
                    _feedbackProvider.OnError(t.Exception);
                }

                _isCurrentlyProcessing = false;
            });
        }

        /// <summary>
        /// Batches are uploaded one at a time, and an exception ends the pass and reaches the
        /// continuation as a faulted task.
        /// </summary>
        async Task ProcessMetricBatches() {
            var filesToUpload = GetFilesToUpload();

            if (filesToUpload.Count == 0) {
                return;
            }

            foreach (var filename in filesToUpload) {
                await _metricBatchUploader.UploadMetricBatch(filename);
            }
        }

        IList<string> GetFilesToUpload() {
            var filter = "metricBatch*";

            // Compares bare file names so that the file currently being written is left out of the
            // upload list.
            return Directory.GetFiles(_logDirectory, filter)
                .Where(x => Path.GetFileName(x) != _currentSink!.LogFileDescription.FileName)
                .ToList();
        }

        public void Dispose() {
            lock (_syncRoot) {
                if (_disposed || _currentSink == null) {
                    return;
                }

                // Ticks are stopped before the current file is closed, so no new upload pass
                // starts afterwards.
                _timerSubscription?.Dispose();
                _currentSink.Dispose();
                _currentSink = null;
                _disposed = true;
            }
        }
    }
}
