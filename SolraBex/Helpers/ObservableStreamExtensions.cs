/*
 * Measures byte throughput on an ObservableStream by turning its OnRead notifications, each
 * carrying a byte count, into transfer events, and can cancel a CancellableStream that stalls or
 * runs slowly. TransferCompleted yields one summary event when the read sequence completes, and
 * TransferSpeed yields a rate event per elapsed window plus a final one on completion.
 * MonitorTransferMetrics forwards both kinds to App.PerformanceEventService and then announces the
 * start. SlidingReadTimeout combines a Timeout on OnRead with TransferSpeed to call a timeout
 * callback. Each Observable.Create subscription keeps its own counters and stopwatches, so
 * separate subscribers never share state.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.Events.Models;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    public static class ObservableStreamExtensions
    {
        /// <summary>
        /// Subscribes to both completed and speed events for pathName and publishes each one as it
        /// arrives. The subscriptions are passed to WithScope with one CompositeDisposable, which
        /// is returned so the caller controls how long monitoring lasts.
        /// </summary>
        public static IDisposable MonitorTransferMetrics<TStartedEvent, TSpeedEvent, TCompletedEvent>([NotNull] this ObservableStream stream, [NotNull] string pathName)
            where TStartedEvent : FileTransferStartedEvent, new()
            where TSpeedEvent : FileTransferProgressEvent, new()
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (pathName == null) throw new ArgumentNullException(nameof(pathName));
            CompositeDisposable disposables = new CompositeDisposable();

            stream.TransferCompleted<TCompletedEvent>(pathName)
                .Subscribe(completed =>
                {
                    App.PerformanceEventService.Publish(completed);
                })
                .WithScope(disposables);

            stream.TransferSpeed<TSpeedEvent>(pathName: pathName)
                .Subscribe(speed =>
                {
                    App.PerformanceEventService.Publish(speed);
                })
                .WithScope(disposables);

            // The started event is published only after both subscriptions exist. Their
            // stopwatches start at subscribe time, so the measured time begins just before this
            // announcement.
            App.PerformanceEventService.Publish(new TStartedEvent() { FilePath = pathName });

            return disposables;
        }

        /// <summary>
        /// The event is built in the completion callback of OnRead, so nothing is emitted until the
        /// underlying read sequence completes. Errors from OnRead are passed straight through.
        /// </summary>
        public static IObservable<TCompletedEvent> TransferCompleted<TCompletedEvent>([NotNull] this ObservableStream stream, [NotNull] string pathName)
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (pathName == null) throw new ArgumentNullException(nameof(pathName));

            return Observable.Create<TCompletedEvent>(obs =>
            {
                // These locals are created per subscriber inside Create, so two subscribers to the
                // same stream measure independently.
                long bytesRead = 0;
                Stopwatch transferStopwatch = Stopwatch.StartNew();
                return stream.OnRead
                    .Subscribe(
                        b =>
                        {

                            if (!transferStopwatch.IsRunning)
                            {
                                transferStopwatch.Start();
                            }

                            bytesRead += b;

                            // On a seekable stream, reaching Length stops the clock at the last
                            // byte. Any delay before OnRead completes is therefore not counted,
                            // and the later Stop in the completion callback has no further effect.
                            if (stream.CanSeek && stream.Position == stream.Length)
                            {
                                transferStopwatch.Stop();
                            }

                        },
                        obs.OnError,
                        () =>
                        {
                            transferStopwatch.Stop();
                            double elapsedMs = transferStopwatch.Elapsed.TotalMilliseconds;
                            // If no time has elapsed, nothing is emitted, which also avoids
                            // dividing by zero below.
                            if (elapsedMs == 0)
                                return;

                            // Example: 2,000,000 bytes over 500 ms gives 4000 bytes per ms and a
                            // Bps of 4,000,000. The time is rounded up, so 499.2 ms is reported as
                            // 500.
                            double bytesPerMs = bytesRead / elapsedMs;
                            long   bps        = Convert.ToInt64(bytesPerMs * 1000);

                            long timeInMilliseconds = Convert.ToInt64(Math.Ceiling(elapsedMs));

                            bool imageType = MimeMapping.IsImageType(pathName);
                            bool videoType = MimeMapping.IsVideoType(pathName);

                            long totalBytes = stream.CanSeek ? stream.Length : 0;
                            // A non-seekable stream cannot report its end, so it always counts as
                            // successful and reports TotalBytes as 0. A seekable stream succeeds
                            // only if its Position equals its Length.
                            bool success    = !stream.CanSeek || stream.Position == totalBytes;

                            TCompletedEvent completed = new TCompletedEvent()
                            {
                                Success = success,
                                TransmittedBytes = bytesRead,
                                TotalBytes = totalBytes,
                                TimeInMilliseconds = timeInMilliseconds,
                                Bps = bps,
                                ImageType = imageType,
                                VideoType = videoType,
                                FilePath = pathName
                            };

                            obs.OnNext(completed);
                        });
            });
        }

        /// <summary>
        /// Reports the rate over consecutive windows of duration, one second by default. A window
        /// is judged only when a read arrives, so a stalled stream emits nothing until its next
        /// read or completion. pathName may be null and is copied into FilePath unchanged.
        /// </summary>
        public static IObservable<TSpeedEvent> TransferSpeed<TSpeedEvent>([NotNull] this ObservableStream stream, TimeSpan? duration = null, string pathName = null)
            where TSpeedEvent : FileTransferProgressEvent, new()
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            duration = duration ?? TimeSpan.FromSeconds(1);

            return Observable.Create<TSpeedEvent>(obs =>
            {

                long bytesRead = 0;
                long totalBytesRead = 0;
                Stopwatch speedStopwatch = Stopwatch.StartNew();
                Stopwatch transferStopwatch = Stopwatch.StartNew();
                // A single event instance is mutated and re-emitted for every window. A subscriber
                // that keeps a reference will see its values change on the next emission.
                TSpeedEvent speedEvent = new TSpeedEvent()
                {
                    FilePath = pathName
                };
                return stream.OnRead
                    .Subscribe(
                        b =>
                        {
                            if (!speedStopwatch.IsRunning)
                            {
                                speedStopwatch.Start();
                            }

                            if (!transferStopwatch.IsRunning)
                            {
                                transferStopwatch.Start();
                            }

                            // PositionBytes tracks the stream Position when the stream can seek.
                            // Otherwise it is a running sum of the reported byte counts.
                            if (stream.CanSeek)
                            {
                                totalBytesRead = stream.Position;
                            }
                            else
                            {
                                totalBytesRead += b;
                            }

                            bytesRead += b;

                            // A read of zero or fewer bytes is still added to the counters but
                            // never closes a window.
                            if (b <= 0)
                                return;

                            TimeSpan elapsed = speedStopwatch.Elapsed;
                            // Example: with the 1 s default, a read arriving at 1.2 s with 600,000
                            // bytes in the window gives 500 bytes per ms and a Bps of 500,000.
                            // BytesRead and the window timer then start over.
                            if (elapsed >= duration)
                            {
                                elapsed = speedStopwatch.Elapsed;
                                if (elapsed.TotalMilliseconds == 0)
                                    return;

                                double bytesPerMs = bytesRead / elapsed.TotalMilliseconds;

                                long bps = Convert.ToInt64(bytesPerMs * 1000);

                                long totalBytes = stream.CanSeek ? stream.Length : 0;

                                speedEvent.Bps = bps;
                                speedEvent.BytesRead = bytesRead;
                                speedEvent.PositionBytes = totalBytesRead;
                                speedEvent.TotalBytes = totalBytes;
                                speedEvent.TimeInMilliseconds = transferStopwatch.ElapsedMilliseconds;
                                speedEvent.ChangeFinished();

                                obs.OnNext(speedEvent);

                                bytesRead = 0;
                                speedStopwatch.Restart();
                            }

                        },
                        obs.OnError,
                        () =>
                        {
                            transferStopwatch.Stop();
                            speedStopwatch.Stop();

                            // On completion, the partial last window is emitted as a final event
                            // before the sequence completes. If that window has no elapsed time,
                            // the method returns early and OnCompleted is not called.
                            if (speedStopwatch.Elapsed.TotalMilliseconds == 0)
                                return;

                            double bytesPerMs = bytesRead / speedStopwatch.Elapsed.TotalMilliseconds;

                            long bps = Convert.ToInt64(bytesPerMs * 1000);

                            long totalBytes = stream.CanSeek ? stream.Length : 0;
                            
                            speedEvent.Bps = bps;
                            speedEvent.BytesRead = bytesRead;
                            speedEvent.PositionBytes = totalBytesRead;
                            speedEvent.TotalBytes = totalBytes;
                            speedEvent.TimeInMilliseconds = transferStopwatch.ElapsedMilliseconds;
                            speedEvent.ChangeFinished();
                            
                            obs.OnNext(speedEvent);

                            bytesRead = 0;
                            obs.OnCompleted();
                        });
            });
        }
        
        /// <summary>
        /// Watches for two conditions. The first is no read for timeoutDuration. The second is
        /// maxConsecutiveSlowTransferEvents speed windows in a row below minBytesPerSecond. Either
        /// one calls onTimeout, which cancels the stream by default. The scheduler for the read
        /// timeout can be supplied; otherwise the default scheduler is used.
        /// </summary>
        public static IDisposable SlidingReadTimeout([NotNull] this CancellableStream stream, TimeSpan timeoutDuration, long minBytesPerSecond = 500, int maxConsecutiveSlowTransferEvents = 5, [CanBeNull] Action<CancellableStream, ObservableStreamTimeoutReason> onTimeout = null, IScheduler scheduler = null)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            onTimeout = onTimeout ?? ((s, r) => s.Cancel());
            CompositeDisposable disposables = new CompositeDisposable();
            // The counter starts at 1, so with the default of 5, the fifth slow window in a row
            // fires onTimeout. Every further slow window fires it again until a fast window resets
            // the counter.
            int consecutiveSlowUploadEvents = 1;
            stream.OnRead
                .Timeout(timeoutDuration, scheduler ?? DefaultScheduler.Instance)
                .SubscribeOnError(e =>
                {
                    // Only timeouts are acted on; any other error from OnRead is ignored by this
                    // handler. A timeout on a seekable stream already at its end is treated as a
                    // finished transfer, not a stall.
                    if (e is TimeoutException)
                    {
                        if (stream.CanSeek && stream.Length == stream.Position)
                            return;
                        onTimeout(stream, ObservableStreamTimeoutReason.ReadTimeout);
                    }
                })
                .WithScope(disposables);

            stream.TransferSpeed<FileTransferProgressEvent>()
                .Subscribe(speed =>
                {
                    // Events marked IsCompleted are skipped, so the short final window emitted at
                    // completion cannot trigger a slow-connection timeout.
                    if (speed.IsCompleted)
                        return;
                    if (speed.Bps < minBytesPerSecond)
                    {
                        if (consecutiveSlowUploadEvents >= maxConsecutiveSlowTransferEvents)
                        {
                            onTimeout(stream, ObservableStreamTimeoutReason.SlowConnection);
                            return;
                        }
                        consecutiveSlowUploadEvents++;
                        return;
                    }

                    consecutiveSlowUploadEvents = 1;
                })
                .WithScope(disposables);

            return disposables;
        }
    }
}
