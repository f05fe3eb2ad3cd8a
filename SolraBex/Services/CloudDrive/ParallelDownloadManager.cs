/*
 * Downloads a cloud drive node into a temporary working file and returns that file with MD5 and
 * CRC32 hex strings, or null when the MD5 differs from the node's stored MD5. Download first opens
 * one request for the whole file; a partial-content (206) answer lets it split the file into
 * several byte ranges, otherwise the open stream is copied in a single pass. In the multi-part
 * path every range request is started at once, each range is copied concurrently into its own temp
 * file, the parts are hashed in order, and then they are joined into the working file. Progress
 * from every part is batched and republished as one combined speed event. Part streams, temp part
 * files and subscriptions are released in a finally block whether the download succeeds, fails or
 * is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public class ParallelDownloadManager
    {
        private readonly ICloudDriveService _service;

        /// <summary>
        /// Supplies the network copy buffer size, the parallel part limits and the batch setting
        /// used for progress events.
        /// </summary>
        private readonly IAppSettings _appSettings;

        private readonly IFileSystem _fileSystem;

        private readonly ILogger _logger;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        public ParallelDownloadManager([AllowNull] ICloudDriveService service, [AllowNull] IAppSettings appSettings,
            [AllowNull] IFileSystem fileSystem, [AllowNull] ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Receives its input as an object and throws ArgumentException unless it is a
        /// LimitedDownloadPartRequest. Because the part stream's Length is the capped part length,
        /// the target file is opened with that size. Both streams are disposed when the copy ends
        /// or fails, and only the part path is returned.
        /// </summary>
        private async Task<LimitedDownloadPartResponse> InternalDownload(object? state)
        {
            if (!(state is LimitedDownloadPartRequest request))
            {
                throw new ArgumentException("state is not a LimitedDownloadPartRequest");
            }

            using (request.PartStream)
            using (Stream fileStream = _fileSystem.DownloadStream(request.PartPath, request.PartStream.Length))
            {
                await request.PartStream.CopyToAsync(fileStream, _appSettings.CloudDriveServiceDownloadNetworkBuffer,
                        request.CancellationToken)
                    .ConfigureAwait(false);

                return new LimitedDownloadPartResponse(request.PartPath);
            }
        }

        /// <summary>
        /// Copies the already-open response stream through the metrics stream straight into the
        /// working file. The MD5 is compared before the CRC is read, so a mismatch returns null
        /// without computing the CRC string.
        /// </summary>
        private async Task<DownloadInfo> DownloadUsingSinglePart<TStartedEvent, TSpeedEvent, TCompletedEvent>(
            ObservableStream innerStream, Node node, FileInfo destinationFile, CancellationToken cancellationToken,
            FileInfo workingFile)
            where TStartedEvent : FileTransferStartedEvent, new()
            where TSpeedEvent : FileTransferProgressEvent, new()
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            string originalMd5;
            string originalCrc;
            using (MonitorTransferMetricsStream<TStartedEvent, TSpeedEvent, TCompletedEvent> downloadStream =
                new MonitorTransferMetricsStream<TStartedEvent, TSpeedEvent, TCompletedEvent>(innerStream,
                        destinationFile.FullName, true))
            using (Stream fileStream = _fileSystem.DownloadStream(workingFile.FullName, innerStream.Length))
            {
                await downloadStream.CopyToAsync(fileStream, _appSettings.CloudDriveServiceDownloadNetworkBuffer,
                                cancellationToken)
                    .ConfigureAwait(false);

                originalMd5 = downloadStream.Md5Hash.ToHexString();

                // The comparison ignores case, so upper- or lower-case hex from either side
                // matches.
                if (!string.Equals(originalMd5, node.ContentProperties.MD5, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Information("Downloaded file MD5 did not match (md5:{md5} node:{nodeId})", originalMd5,
                        node.NodeId);

                    return null;
                }

                originalCrc = downloadStream.Crc32Hash.ToHexString();
            }

            // FileInfo caches its state, so Refresh is needed to see the file written above; a
            // missing file throws TemporaryFileAccessException instead of returning.
            workingFile.Refresh();
            if (!workingFile.Exists)
            {
                _logger.Warning("Destination file for download did not exist {workingFile}.",
                    workingFile.FullName);

                throw new TemporaryFileAccessException("Destination file for download did not exist",
                    workingFile.FullName);
            }

            return new DownloadInfo(workingFile, originalMd5, originalCrc);
        }

        /// <summary>
        /// Handles the ranged case chosen by Download. The first response stream is not copied
        /// here; it is only wrapped so its completion and speed observables can be subscribed to.
        /// The data itself comes from new ranged requests, one per part.
        /// </summary>
        private async Task<DownloadInfo> DownloadUsingMultipleParts<TStartedEvent, TSpeedEvent, TCompletedEvent>(
            ObservableStream originalBaseStream, int parts, Node node, FileInfo destinationFile,
            CancellationToken cancellationToken, FileInfo workingFile)
            where TStartedEvent : FileTransferStartedEvent, new()
            where TSpeedEvent : FileTransferProgressEvent, new()
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            ConcurrentQueue<TCompletedEvent> completedParts = new ConcurrentQueue<TCompletedEvent>();

            using (MonitorTransferMetricsStream<TStartedEvent, TSpeedEvent, TCompletedEvent> downloadStream =
                new MonitorTransferMetricsStream<TStartedEvent, TSpeedEvent, TCompletedEvent>(originalBaseStream,
                    destinationFile.FullName, true))
            {
                // Running byte total shared by every part's progress callback. Those callbacks run
                // on the task pool, so the total is updated with Interlocked.Add.
                long bytesDownloaded = 0;
                TSpeedEvent speedEvent = new TSpeedEvent();

                void OnCompletedReceived(TCompletedEvent completed)
                {
                    completedParts.Enqueue(completed);
                }

                // Merges a batch of progress events into one event: the bytes are summed and added
                // to the running total, Bps is averaged, and the time is the batch maximum.
                // Example: events of 1000 and 3000 bytes at 2000 and 4000 Bps publish BytesRead
                // 4000 and Bps 3000, and advance PositionBytes by 4000.
                void OnSpeedReceived(IList<TSpeedEvent> speed)
                {
                    // Average and Max throw on an empty sequence, so an empty batch publishes
                    // nothing.
                    if (speed.Count == 0)
                    {
                        return;
                    }

                    long totalBytesRead = speed.Sum(x => x.BytesRead);
                    long totalBytesPosition = Interlocked.Add(ref bytesDownloaded, totalBytesRead);
                    long averageBps = Convert.ToInt64(speed.Average(x => x.Bps));
                    long totalTime = speed.Max(x => x.TimeInMilliseconds);

                    speedEvent.Bps = averageBps;
                    speedEvent.BytesRead = totalBytesRead;
                    speedEvent.PositionBytes = totalBytesPosition;
                    speedEvent.TimeInMilliseconds = totalTime;
                    speedEvent.ChangeFinished();

                    App.PerformanceEventService.Publish(speedEvent);
                }

                // Integer division gives each part the same size, and the last part takes the
                // remainder. Example: length 10 with 3 parts gives partSize 3 and the ranges 0-2,
                // 3-5 and 6-9, where the last part is 4 bytes long.
                long length = originalBaseStream.Length;
                long partSize = length / parts;
                long[] totals = new long[parts];

                // Opened part streams are queued as they arrive, so finally can dispose them even
                // if a later request fails before the array is built. Part paths are queued so
                // their temp files can be deleted.
                CompositeDisposable? disposable = null;
                Stream[]? streams = null;
                ConcurrentQueue<Stream> openedParts = new ConcurrentQueue<Stream>();
                ConcurrentQueue<string> partPaths = new ConcurrentQueue<string>();

                try
                {
                    // Select starts one request for each index as Range emits it, so all requests
                    // run at the same time. Concat still yields the results in index order, which
                    // means streams[i] always belongs to range i. The first failed request ends
                    // the await with its exception.
                    streams = await Enumerable.Range(0, parts)
                        .ToObservable()
                        .Select(async i =>
                        {
                            // The range end passed to DownloadFile is inclusive, which is why 1 is
                            // subtracted from position plus length.
                            long position = i * partSize;
                            long tempLength = i == parts - 1
                                ? length - (i * partSize)
                                : partSize;

                            totals[i] = tempLength;

                            cancellationToken.ThrowIfCancellationRequested();
                            AmazonHttpResponse<ObservableStream> part = await _service
                                .DownloadFile(node.NodeId, position, position + tempLength - 1, cancellationToken)
                                .ReturnOrThrowExceptionOnFailure()
                                .ConfigureAwait(false);

                            openedParts.Enqueue(part.Data);
                            return part.Data;
                        })
                        .Concat()
                        .ToArray();

                    cancellationToken.ThrowIfCancellationRequested();
                    // These subscriptions are held in the composite so finally can dispose them
                    // after the parts are processed.
                    disposable = new CompositeDisposable(
                        downloadStream.CompletedObservable
                            .Subscribe(OnCompletedReceived),
                        downloadStream.SpeedObservable
                            .Buffer(_appSettings.MonitorTransferMetricsBuffer)
                            .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                            .Subscribe(OnSpeedReceived)
                    );

                    // Every part is copied concurrently into its own temp file, and Concat keeps
                    // the responses in part order. Path.GetTempFileName creates the file, and its
                    // path is queued before the copy starts so it is deleted even if the copy
                    // fails.
                    LimitedDownloadPartResponse[] responses = await Enumerable
                        .Range(0, streams.Length)
                        .ToObservable()
                        .Select(i =>
                        {
                            long workLength = totals[i];

                            Stream partStream = streams[i];
                            string partPath = Path.GetTempFileName();
                            partPaths.Enqueue(partPath);

                            // Caps the part's reads at its expected length, which also sets the
                            // size of the file that InternalDownload writes.
                            LimitedPartStream limitedPartStream =
                                new LimitedPartStream(partStream, workLength);

                            // Every part reports to the same OnSpeedReceived, so the published
                            // position is the sum of bytes across all parts.
                            limitedPartStream.TransferSpeed<TSpeedEvent>()
                                .Buffer(_appSettings.MonitorTransferMetricsBuffer)
                                .ObserveOn(ReactiveUI.RxApp.TaskpoolScheduler)
                                .Subscribe(OnSpeedReceived);

                            LimitedDownloadPartRequest request =
                                new LimitedDownloadPartRequest(limitedPartStream, partPath, cancellationToken);

                            return InternalDownload(request);
                        })
                        .Concat()
                        .ToArray();

                    cancellationToken.ThrowIfCancellationRequested();

                    const int orderBy16 = 16;
                    // First pass: the part files are fed to HashStream in order, so the hashes
                    // cover the content exactly as it will be joined. A mismatch is found before
                    // the working file is written.
                    HashStream hashStream = new HashStream();
                    foreach (LimitedDownloadPartResponse response in responses)
                    {
                        using (Stream fileStream = _fileSystem.OpenFileStream(response.PartPath,
                            FileAccess.Read,
                            FileMode.Open, FileShare.ReadWrite, orderBy16))
                        {
                            await fileStream
                                .CopyToAsync(hashStream, _appSettings.CloudDriveServiceDownloadNetworkBuffer,
                                    cancellationToken)
                                .ConfigureAwait(false);
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    string originalMd5 = hashStream.Md5Hash.ToHexString();

                    // Returning null here still runs finally, which deletes the part files.
                    if (!string.Equals(originalMd5, node.ContentProperties.MD5, StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Information("MD5 of downloaded file node id was not the same as remote {nodeid}",
                            node.NodeId);

                        return null;
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // Each part is written in order into the working file, which is opened once
                    // (DownloadStream opens at offset 0).
                    using (Stream downloadFileStream = _fileSystem.DownloadStream(workingFile.FullName, length))
                    foreach (LimitedDownloadPartResponse response in responses)
                    {
                        using (Stream fileStream = _fileSystem.OpenFileStream(response.PartPath,
                            FileAccess.Read,
                            FileMode.Open, FileShare.ReadWrite, orderBy16))
                        {
                            await fileStream
                                .CopyToAsync(downloadFileStream, _appSettings.CloudDriveServiceDownloadNetworkBuffer,
                                    cancellationToken)
                                .ConfigureAwait(false);
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // The CRC comes from the same ordered pass as the MD5, not from the working
                    // file.
                    string originalCrc = hashStream.Crc32Hash.ToHexString();

                    cancellationToken.ThrowIfCancellationRequested();

                    workingFile.Refresh();

                    if (!workingFile.Exists)
                    {
                        _logger.Warning("Destination file for download did not exist {workingFile}.",
                            workingFile.FullName);

                        throw new TemporaryFileAccessException("Destination file for download did not exist",
                            workingFile.FullName);
                    }

                    return new DownloadInfo(workingFile, originalMd5, originalCrc);
                }
                finally
                {
                    // If the array of part streams exists it holds every opened part; otherwise
                    // only the parts queued before the failure are disposed.
                    if (streams != null)
                    {
                        foreach (Stream part in streams)
                        {
                            part.Dispose();
                        }
                    }
                    else
                    {
                        while (openedParts.TryDequeue(out Stream opened))
                        {
                            opened.Dispose();
                        }
                    }

                    // An IOException from deleting a part file is logged, so cleanup goes on and
                    // the original result or exception is kept.
                    while (partPaths.TryDequeue(out string partPath))
                    {
                        try
                        {
                            File.Delete(partPath);
                        }
                        catch (IOException ex)
                        {
                            _logger.Warning(ex, "Could not delete part file {partPath}.", partPath);
                        }
                    }

                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when the MD5 does not match. The working file is a fresh temp path, and the
        /// caller receives it in the result.
        /// </summary>
        [ItemCanBeNull]
        public async Task<DownloadInfo> Download<TStartedEvent, TSpeedEvent, TCompletedEvent>(
            [AllowNull] Node node, [AllowNull] FileInfo destinationFile, CancellationToken cancellationToken)
            where TStartedEvent : FileTransferStartedEvent, new()
            where TSpeedEvent : FileTransferProgressEvent, new()
            where TCompletedEvent : FileTransferCompletedEvent, new()
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (destinationFile == null)
            {
                throw new ArgumentNullException(nameof(destinationFile));
            }

            string tempFile = PathEx.GetTempFilePath();

            FileInfo workingFile = new FileInfo(tempFile);

            cancellationToken.ThrowIfCancellationRequested();
            long? start;

            //if src size == 0 then the server will throw
            if (node.ContentProperties.Size <= 0)
            {
                start = null;
            }
            else
            {
                start = 0;
            }

            AmazonHttpResponse<ObservableStream> response = await _service
                .DownloadFile(node.NodeId, start, null, cancellationToken)
                .ReturnOrThrowExceptionOnFailure()
                .ConfigureAwait(false);

            // The server's 206 answer decides whether ranged parallel parts are used at all; any
            // other success status forces the single-part path.
            bool transferredPartialContent = response.StatusCode == System.Net.HttpStatusCode.PartialContent;

            int parts = 1;
            long length = response.Data.Length;

            if (transferredPartialContent)
            {
                // The part count is the smaller of the configured maximum and length divided by
                // the minimum part size, and both are at least 1. Example: a maximum of 8 and a
                // minimum of 1048576 bytes give 3 parts for a 3670016-byte file. Convert.ToInt32
                // throws OverflowException if the quotient exceeds the int range.
                parts = Math.Max(1, _appSettings.ParallelDownloadMaxParts);

                int maxParts = Math.Max(1, Convert.ToInt32(length / _appSettings.ParallelDownloadMinPartSizeInBytes));
                if (maxParts < parts)
                {
                    parts = maxParts;
                }
            }

            if (parts == 1)
            {
                // The single-part path reuses the already-open response stream, so no second
                // request is made.
                return await DownloadUsingSinglePart<TStartedEvent, TSpeedEvent, TCompletedEvent>(response.Data, node,
                    destinationFile,
                    cancellationToken, workingFile).ConfigureAwait(false);
            }
            else
            {
                return await DownloadUsingMultipleParts<TStartedEvent, TSpeedEvent, TCompletedEvent>(response.Data,
                    parts,
                    node, destinationFile, cancellationToken, workingFile).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Carries a part's capped stream, the temp file path and the token into InternalDownload.
        /// </summary>
        private class LimitedDownloadPartRequest
        {
            public LimitedDownloadPartRequest([AllowNull] Stream partStream, [AllowNull] string partPath,
                CancellationToken cancellationToken)
            {
                PartStream = partStream;
                PartPath = partPath;
                CancellationToken = cancellationToken;
            }

            [AllowNull]
            public Stream PartStream { get; }

            [AllowNull]
            public string PartPath { get; }

            public CancellationToken CancellationToken { get; }
        }

        private class LimitedDownloadPartResponse
        {
            public LimitedDownloadPartResponse([AllowNull] string partPath)
            {
                PartPath = partPath;
            }

            [AllowNull]
            public string PartPath { get; }
        }

        /// <summary>
        /// Stops reading after the given length, so a copy ends at the part boundary. Position
        /// counts the bytes returned and cannot be set.
        /// </summary>
        private class LimitedPartStream : ObservableStream
        {
            private long _position;

            public LimitedPartStream([AllowNull] Stream innerStream, long length) : base(innerStream, true)
            {
                Length = length;
                _position = 0;
            }

            public override int Read([AllowNull] byte[] buffer, int offset, int count)
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }

                // Clamps each read to the bytes still allowed. Example: with Length 10 and
                // Position 8, a request for 4096 reads at most 2, and once Position reaches Length
                // it asks for 0.
                int biggestCount = Convert.ToInt32(Math.Min(count, Length - Position));

                int read = base.Read(buffer, offset, biggestCount);

                _position += read;

                return read;
            }

            public override long Length { get; }

            public override long Position
            {
                get => _position;
                set => throw new NotSupportedException();
            }
        }
    }
}
