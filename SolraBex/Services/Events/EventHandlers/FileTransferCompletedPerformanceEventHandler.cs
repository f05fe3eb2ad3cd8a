/*
 * Turns each completed file transfer event into one health metric record and, for some uploads,
 * into business metrics. OnNext builds a dictionary of metric names and values. A failure yields
 * only Success = 0. A success adds count, bytes, time and a byte total keyed by media kind. For
 * backup, manual and sync uploads, the file is placed in a size class, and the pivot and the
 * business metric names use the same two thresholds for this. Multipart part uploads never produce
 * the health record.
 */
using System;
using System.Collections.Generic;

using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.Models;

using NullGuard;

using Serilog.Events;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class FileTransferCompletedPerformanceEventHandler : PerformanceEventHandler<FileTransferCompletedEvent>
    {
        /// <summary>
        /// Bps is added only when at least 10 MiB (10,485,760 bytes) were transmitted, so short
        /// transfers add no throughput values.
        /// </summary>
        private const long MinBytesToTransmitBps = 10 * 1024 * 1024;
        /// <summary>
        /// Size classes: up to 50 MiB inclusive is small, up to 5 GiB inclusive is medium, and
        /// anything above 5 GiB is large.
        /// </summary>
        private const long MinBytesForMediumSizeFile = 50 * 1024 * 1024;
        /// <summary>
        /// The L suffix keeps the arithmetic in long, because 5,368,709,120 does not fit in an int.
        /// </summary>
        private const long MaxBytesForMediumSizeFile = 5L * 1024 * 1024 * 1024;
        private const string BackupUploadsName = "BackupUploads";
        private const string ManualUploadsName = "Uploads";
        private const string SyncUploadsName = "SyncUploads";
        private const string MultipartPartUploadsName = "MultipartUploadPartUpload";

        public override void OnNext(FileTransferCompletedEvent metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }

            // Attribute for successful event
            Dictionary<string, long> metrics;
            // Stays null unless the transfer succeeded under one of the three upload names, so
            // every other record is sent without a size pivot.
            Enum[] pivots = null;

            if (metric.Success)
            {
                metrics = new Dictionary<string, long>
                          {
                              { "Count", 1 },
                              { "Success", 1 },
                              { "Bytes", metric.TotalBytes },
                              { "TimeInMilliseconds", metric.TimeInMilliseconds }
                          };

                // Only one media key is added, and image takes precedence when both flags are set.
                if (metric.ImageType)
                {
                    metrics.Add("Image", metric.TotalBytes);
                }
                else if (metric.VideoType)
                {
                    metrics.Add("Video", metric.TotalBytes);
                }
                else
                {
                    metrics.Add("Other", metric.TotalBytes);
                }

                // Example: 60 MiB is above 50 MiB and not above 5 GiB, so the pivot is Medium.
                var pivot = GetPivotNameByFileSize(MinBytesForMediumSizeFile, MaxBytesForMediumSizeFile, metric.TotalBytes);

                // Only these three names get the zero-byte and large-video counters, the pivot and
                // the business metrics. Any other name keeps just the base keys.
                switch (metric.HealthName)
                {
                    case BackupUploadsName:
                    case ManualUploadsName:
                    case SyncUploadsName:
                        AddHealthMetricsZeroByteAndOverFiveGigaByteVideoFile(metrics, metric);

                        pivots = new Enum[] { pivot };
                        PublishBusinessMetrics(MinBytesForMediumSizeFile, MaxBytesForMediumSizeFile, metric);
                        break;
                }
            }
            else
            {
                // A failed transfer carries no count, bytes or time, only Success = 0.
                metrics = new Dictionary<string, long>
                          {
                              { "Success", 0 }
                          };
            }

            // This check runs for both outcomes, so a failed transfer that moved at least 10 MiB
            // still reports Bps. For example, 12 MiB transmitted passes the check.
            if (metric.TransmittedBytes >= MinBytesToTransmitBps)
            {
                metrics.Add("Bps", metric.Bps);
            }

            // [Mulitpart] java client already has sumary health metric for all part upload, we don't need this
            if (metric.HealthName != MultipartPartUploadsName)
            {
                App.AddHealthMetric(metric.HealthName, metrics, PathEx.ObfuscatePath(metric.FilePath), LogEventLevel.Information, pivots); 
            }
        }

        /// <summary>
        /// Both bounds are inclusive: exactly 50 MiB is Small and exactly 5 GiB is Medium.
        /// </summary>
        private Enum GetPivotNameByFileSize(long lower, long upper, long size)
        {
            return
                (size <= lower) ? Pivots.FileSize.Small :
                (size <= upper) ? Pivots.FileSize.Medium :
                Pivots.FileSize.Large;
        }

        /// <summary>
        /// Repeats the size comparison used for the pivot to choose a matching count name and time
        /// name. It then records one count and the elapsed milliseconds, tagged with the media kind
        /// and the health name.
        /// </summary>
        private void PublishBusinessMetrics(long lower, long upper, FileTransferCompletedEvent metric)
        {
            var countName =
                (metric.TotalBytes <= lower) ? BusinessMetrics.FileSizeSmall :
                (metric.TotalBytes <= upper) ? BusinessMetrics.FileSizeMedium :
                BusinessMetrics.FileSizeLarge;

            var timeName =
                (metric.TotalBytes <= lower) ? BusinessMetrics.FileSizeSmallTime :
                (metric.TotalBytes <= upper) ? BusinessMetrics.FileSizeMediumTime :
                BusinessMetrics.FileSizeLargeTime;

            var operation =
                (metric.ImageType) ? "Image" :
                (metric.VideoType) ? "Video" :
                "Other";

            App.AddBusinessMetric(countName, 1, operation, metric.HealthName);
            App.AddBusinessMetric(timeName, metric.TimeInMilliseconds, operation, metric.HealthName);
        }

        /// <summary>
        /// A zero-byte file takes precedence. A video counts only when it is strictly above 5 GiB,
        /// so a video of exactly 5 GiB is not counted.
        /// </summary>
        private void AddHealthMetricsZeroByteAndOverFiveGigaByteVideoFile(Dictionary<string, long> metrics, FileTransferCompletedEvent metric)
        {
            if (metric.TotalBytes == 0)
            {
                metrics.Add("ZeroByteFileCount", 1);
            }
            else if (metric.VideoType && metric.TotalBytes > MaxBytesForMediumSizeFile)
            {
                metrics.Add("OverFiveGigaByteVideoFileCount", 1);
            }
        }
    }
}
