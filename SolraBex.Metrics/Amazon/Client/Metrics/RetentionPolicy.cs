/*
 * Deletes batch files from the device's log directory in three passes: files beyond a count limit,
 * files older than an expiry age, and empty files. Each pass lists the directory anew, so files
 * removed by an earlier pass are not seen by later ones, and every deletion or failure is reported
 * to the feedback provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.Client.Metrics.Infrastructure;

namespace Amazon.Client.Metrics {
    internal class RetentionPolicy : IRetentionPolicy {
        readonly IFileSystem _fileSystem;
        readonly IFeedbackProvider _feedbackProvider;
        readonly string _logFileDirectory;
        readonly IMetricsClientConfiguration _metricsClientConfiguration;

        public RetentionPolicy(IMetricsClientConfiguration metricClientConfiguration,
            DeviceInfoManager deviceInfoManager,
            IFileSystem fileSystem,
            IFeedbackProvider feedbackProvider) {
            _logFileDirectory = deviceInfoManager.LogFilesDirectory;
            _metricsClientConfiguration = metricClientConfiguration;
            _fileSystem = fileSystem;
            _feedbackProvider = feedbackProvider;
        }

        public void ApplyPolicy() {
            EnforceMaxRetainFileCount();
            EnforceExpirationTime();
            EnforceEmptyFileRemoval();
        }

        void EnforceMaxRetainFileCount() {
            // Sorting newest first by creation time and then skipping the MaxRetainFileCount
            // newest leaves only the surplus; for example, with a limit of 5 and 8 files, the 3
            // oldest are removed.
            var filePaths = _fileSystem.GetFiles(_logFileDirectory)
                .OrderByDescending(m => _fileSystem.GetFileCreationTime(m))
                .Skip(_metricsClientConfiguration.MaxRetainFileCount)
                .ToList();

            RemoveFiles(filePaths, MetricBatchDeleteReason.FileMaxRetainCountExceeded);
        }

        void EnforceExpirationTime() {
            var timeNow = DateTimeOffset.Now;

            // A file counts as expired only when its age is strictly greater than the configured
            // number of days, measured from its creation time rather than its last write.
            var filePaths = _fileSystem.GetFiles(_logFileDirectory)
                .Where(m => (timeNow.Subtract(_fileSystem.GetFileCreationTime(m)) >
                             TimeSpan.FromDays(_metricsClientConfiguration.MaxMetricBatchExpirationTimeInDays)));

            RemoveFiles(filePaths, MetricBatchDeleteReason.FileExpired);
        }

        void EnforceEmptyFileRemoval() {
            var filePaths = _fileSystem.GetFiles(_logFileDirectory)
                .Where(m => (_fileSystem.GetFileSize(m) == 0));

            RemoveFiles(filePaths, MetricBatchDeleteReason.FileEmpty);
        }

        /// <summary>
        /// A failure to delete one file is reported through OnError and does not stop the loop, and
        /// OnMetricBatchRemoved is called only after a successful delete.
        /// </summary>
        void RemoveFiles(IEnumerable<string> fileNames, MetricBatchDeleteReason reason) {
            foreach (string fileName in fileNames) {
                string filePath = Path.Combine(_logFileDirectory, fileName);

                try {
                    _fileSystem.Delete(filePath);

                    _feedbackProvider.OnMetricBatchRemoved(filePath, reason);

                }
                catch (Exception exc) {
                    _feedbackProvider.OnError(exc);
                }
            }
        }
    }
}
