/*
 * Presents a node's place in a folder tree as one flat sequence: ancestors first, then the current
 * node, then its children. The indexer, both IndexOf overloads and ToList use that same order, so
 * index ParentsCount is the current node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Resources;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public class NodeBranch : NSObject
    {
        [CanBeNull]
        public PathNodeList Parents { get; set; }

        public PathNode Current { get; set; }

        [CanBeNull]
        public List<PathNode> Children { get; set; }

        [NotNull]
        public string Name => Current?.Name ?? Strings.clouddrive_desktop_clouddrivepicker_nonamefolder;

        public int ParentsCount => Parents?.Count ?? 0;

        public int ChildrenCount => Children?.Count ?? 0;

        /// <summary>
        /// Counts the current node as one item, so 3 parents and 2 children give 6.
        /// </summary>
        public int TotalItems => ParentsCount + ChildrenCount + 1;

        [NotNull]
        public new PathNode this[int index]
        {
            get
            {
                // A null Parents makes the lifted comparison false, so control falls through. With
                // 2 parents, indices 0 and 1 are parents, 2 is Current, and 3 and up map to
                // Children[index - 3].
                if (index < Parents?.Count)
                    return Parents[index];
                if (index == (Parents?.Count ?? 0))
                    return Current;
                return Children[index - ParentsCount - 1];
            }
        }

        public int IndexOf([NotNull]PathNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            // Current is checked before the lists, so a node that also sits in Parents or Children
            // reports the current node's index.
            if (Current == node)
                return ParentsCount;
            if (Parents?.Contains(node) ?? false)
                return Parents.IndexOf(node);
            if (Children?.Contains(node) ?? false)
                return ParentsCount + 1 + Children.IndexOf(node);
            return -1;
        }

        public int IndexOf([NotNull]string nodeId)
        {
            if (nodeId == null)
                throw new ArgumentNullException(nameof(nodeId));
            // Matches on the wrapped Node's NodeId, which requires Current to be set. Each list is
            // scanned twice: once by Any and again to find the index.
            if (Current.Node.NodeId == nodeId)
                return ParentsCount;
            if (Parents?.Any(n => n.Node.NodeId == nodeId) ?? false)
                return Parents.FindIndex(n => n.Node.NodeId == nodeId);
            if (Children?.Any(n => n.Node.NodeId == nodeId) ?? false)
                return ParentsCount + 1 + Children.FindIndex(n => n.Node.NodeId == nodeId);
            return -1;
        }

        [NotNull]
        public List<PathNode> ToList()
        {
            var result = new List<PathNode>();
            if (Parents != null)
                result.AddRange(Parents);
            result.Add(Current);
            if (Children != null)
                result.AddRange(Children);
            return result;
        }
    }
}
