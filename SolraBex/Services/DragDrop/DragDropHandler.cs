/*
 * Queues dropped paths for a one-time backup, either to a given node or, when none is given, to a
 * default destination resolved through the backup path mapper. Unlike the BaseOption subclasses,
 * it shows no toast, publishes no event and lets exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Schedules;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public class DragDropHandler : IDragDropHandler
    {
        private static readonly string[] DefaultDragDropDestination = new[] { "Pictures", "Desktop" };

        private readonly IBackupPathMapper _pathMapper;
        private readonly IEnumerationService _enumerationService;

        public DragDropHandler(IBackupPathMapper pathMapper,
                               IEnumerationService enumerationService)
        {
            if (pathMapper == null)
            {
                throw new ArgumentNullException("pathMapper", "[NullGuard] pathMapper is null.");
            }
            if (enumerationService == null)
            {
                throw new ArgumentNullException("enumerationService", "[NullGuard] enumerationService is null.");
            }
            _pathMapper = pathMapper;
            _enumerationService = enumerationService;
        }

        public async Task Dispatch(IEnumerable<string?> paths, [CanBeNull] string? destinationNodeId = null)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths", "[NullGuard] paths is null.");
            }
            // An empty string counts as no destination, the same as null.
            if (string.IsNullOrEmpty(destinationNodeId))
            {
                // Resolved on each call that lacks a destination, using the fixed two-entry array
                // above.
                var defaultLocation = await _pathMapper.GetOrCreateBackupDestination(DefaultDragDropDestination).ConfigureAwait(false);

                destinationNodeId = defaultLocation.NodeId;
            }

            _enumerationService.EnumerateOneTimeBackupUploadPaths(paths, destinationNodeId);
        }
    }
}
