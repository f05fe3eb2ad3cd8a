/*
 * Keeps a list of PathNode entries built from nodes or names, where each wrapping Add tags the new
 * PathNode with the list's current Count as its index. PathNode entries that are already built are
 * appended unchanged and keep their own indexes. GetRelativePath joins the names of the non-root
 * entries into a path that starts with the separator.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    #endregion

    public class PathNodeList : List<PathNode>
    {
        public PathNodeList()
        {
        }

        /// <summary>
        /// Routes through AddRange(List&lt;Node&gt;), so every node is wrapped and indexed 0, 1, 2
        /// in order.
        /// </summary>
        public PathNodeList([NotNull] List<Node> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            AddRange(nodes);
        }

        public PathNodeList([NotNull] List<PathNode> pathNodes)
        {
            if (pathNodes == null)
            {
                throw new ArgumentNullException(nameof(pathNodes));
            }

            AddRange(pathNodes);
        }

        public void Add([NotNull] string name, [CanBeNull] Node node)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Count before the add is the new entry's index, e.g. the third entry gets 2. The node
            // may be null, which is why the name is passed separately.
            base.Add(new PathNode(name, node, Count));
        }

        public void Add([NotNull] Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            base.Add(new PathNode(node, Count));
        }

        public void AddRange([NotNull] List<Node> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            foreach (var node in nodes)
            {
                Add(node);
            }
        }

        public void AddRange([NotNull] List<PathNode> nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException(nameof(nodes));
            }

            foreach (var node in nodes)
            {
                // Appended as-is through base.Add, so the indexes carried over from the source
                // list may not match their positions here.
                base.Add(node);
            }
        }

        [NotNull]
        public string GetRelativePath([NotNull] string seperator = "/", Func<string, string> nameSanitization = null)
        {
            if (seperator == null)
            {
                throw new ArgumentNullException(nameof(seperator));
            }

            // The default sanitizer only swaps null names for "_". A custom function also receives
            // null names and must handle them.
            nameSanitization = nameSanitization ?? (name => name ?? "_");

            var nodeNames = this.Where(x => !x.IsRoot).Select(x => nameSanitization(x.Name)).ToList();

            var joined = string.Join(seperator, nodeNames);

            // The leading separator is always added: entries root, "A" and "B" give "/A/B", while
            // a list with only root entries or no entries gives "/".
            joined = $"{seperator}{joined}";

            return joined;
        }
    }
}
