/*
 * Walks a folder tree breadth first and passes every object it finds to a sink. The sink is either
 * a list that is returned once the walk ends, or a blocking collection that a background task
 * fills while the caller consumes it. Both entry points share WalkTree and differ only in that
 * sink. WalkTree keeps a queue of folders. For each folder it asks the resolver for an enumerator,
 * lists the folder, and drops the first item except on the root. It wraps objects found inside a
 * photo library, reports folders that fail to list as error items, and queues subfolders.
 * Cancellation is checked once per folder and again per item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// Walks a tree breadth first, each folder listed by the enumerator the resolver picks for it (plain folder or
    /// photo library). The root comes first; a folder that can't be listed gives an item with its exception.
    /// Objects inside a photo library come as PhotoLibraryFileSystemObject.
    /// </summary>
    public class FileSystemWalker : IFileSystemWalker
    {
        private readonly IFileSystemEnumeratorResolver _resolver;
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly ILogger _logger;

        public FileSystemWalker([NotNull] IFileSystemEnumeratorResolver resolver, [NotNull] IPhotoLibraryService photoLibraryService, [NotNull] ILogger logger)
        {
            _resolver = resolver;
            _photoLibraryService = photoLibraryService;
            _logger = logger;
        }

        public BlockingCollection<WalkedFileSystemObject> WalkAsync(string path, string[] ignoredPaths = null, int? capacity = null,
            CancellationToken cancellationToken = default)
        {
            // A null or non-positive capacity gives an unbounded collection. With capacity 100,
            // Add blocks once 100 items wait unconsumed, so the walk runs at the consumer's pace.
            var collection = capacity > 0
                ? new BlockingCollection<WalkedFileSystemObject>(capacity.Value)
                : new BlockingCollection<WalkedFileSystemObject>();
            // The task is not awaited, so the collection is returned at once. Consumers learn that
            // the walk has ended only when adding is completed.
            Task.Run(async () =>
            {
                try
                {
                    // Add takes the token, so a walk blocked on a full collection ends with
                    // OperationCanceledException on cancel, which the next catch swallows.
                    await WalkTree(path, ignoredPaths, item => collection.Add(item, cancellationToken), cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Walking {path} failed", path);
                }
                finally
                {
                    // Completing in finally covers cancel and failure too. Without it, a consumer
                    // of GetConsumingEnumerable would wait forever.
                    collection.CompleteAdding();
                }
            });
            return collection;
        }

        public async Task<IEnumerable<WalkedFileSystemObject>> Walk(string path, string[] ignoredPaths = null,
            CancellationToken cancellationToken = default)
        {
            var items = new List<WalkedFileSystemObject>();
            // The list is only filled by the single walk task and is read after that task ends, so
            // it needs no locking. A token cancelled before the start makes the await throw.
            await Task.Run(() => WalkTree(path, ignoredPaths, items.Add, cancellationToken), cancellationToken).ConfigureAwait(false);
            return items;
        }

        private async Task WalkTree(string root, string[] ignoredPaths, Action<WalkedFileSystemObject> add, CancellationToken cancellationToken)
        {
            // Ignoring is an ordinal, case-insensitive prefix test on each found path. It does not
            // apply to the root, which is never tested.
            bool IsIgnored(string p) => ignoredPaths != null && ignoredPaths.Any(i => p.StartsWith(i, StringComparison.OrdinalIgnoreCase));

            var folders = new Queue<string>();
            folders.Enqueue(root);
            // Only the root's listing keeps its first item, because there is no parent listing to
            // have given the root.
            var isRoot = true;
            while (folders.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var folder = folders.Dequeue();
                var found = new List<LocalFileSystemObject>();
                try
                {
                    var items = await _resolver.GetEnumerator(folder).GetTopLevelItems(folder).ConfigureAwait(false);
                    // the first item is the folder itself, already given as a child of its parent
                    found.AddRange(isRoot ? items : items.Skip(1));
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    // The failed folder adds no children, and its queue entry is gone, so the walk
                    // goes on with the other folders.
                    _logger.Warning(e, "Could not list {folder}", folder);
                    add(new WalkedFileSystemObject(fsoPath: folder, exception: e));
                }

                isRoot = false;
                // Only the out value is used: it is non-null when the listed folder lies inside a
                // photo library, and every child is then wrapped with that library path.
                _photoLibraryService.IsPhotoLibraryContent(folder, out var photoLibraryPath);
                foreach (var fso in found.Where(f => f != null && !IsIgnored(f.Path)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Objects that are already PhotoLibraryFileSystemObject are passed on as they
                    // are, so they are never wrapped twice.
                    add(new WalkedFileSystemObject(photoLibraryPath == null || fso is PhotoLibraryFileSystemObject
                        ? fso
                        : new PhotoLibraryFileSystemObject(fso, photoLibraryPath)));
                    // Only folders are queued, and never one equal to the listed folder after
                    // normalizing. The root listing keeps the root itself as its first item, and
                    // without this test the root would be queued again.
                    if (fso.TargetType == TargetType.Folder && fso.Path != PathEx.NormalizePathWithoutTrailingSlash(folder))
                        folders.Enqueue(fso.Path);
                }
            }
        }
    }
}
