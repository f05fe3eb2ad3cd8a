/*
 * Maps a cloud node to the local path it downloads to. The root node maps to the destination
 * folder itself. A node of kind folder, file or visual collection maps to the destination joined
 * with the local form of its name from PathEx.GetLocalName. Any other kind is rejected with
 * ArgumentOutOfRangeException, and a warning is logged whenever the local name differs from the
 * cloud name.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualDownload
{
    public class DownloadDestinationMapper
    {
        private readonly ILogger _logger;

        public DownloadDestinationMapper(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _logger = logger;
        }

        public string GetLocalPathForNode([NotNull] string destinationPath, [NotNull] Node node)
        {
            if (destinationPath == null)
            {
                throw new ArgumentNullException(nameof(destinationPath));
            }

            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // The root check comes before the kind check, so a root node returns destinationPath
            // whatever its Kind.
            if (node.IsRoot)
            {
                return destinationPath;
            }

            ThrowIfNotValidNodeType(node);
            var localName = PathEx.GetLocalName(node.Name);
            if (localName != node.Name)
            {
                LogNodeNameSanitization(node, localName);
            }

            // Only the node's own name is appended, so any deeper nesting comes from the
            // destinationPath the caller passes.
            return Path.Combine(destinationPath, localName);
        }

        private static void ThrowIfNotValidNodeType(Node node)
        {
            if (node.Kind == "FOLDER" ||
                node.Kind == "FILE" ||
                node.Kind == "VISUAL_COLLECTION")
            {
                return;
            }

            // The Kind string is passed as both the parameter name and the actual value, and the
            // message argument is the literal "Kind".
            throw new ArgumentOutOfRangeException(node.Kind, node.Kind, nameof(node.Kind));
        }

        private void LogNodeNameSanitization(Node node, string sanitizedName)
        {
            _logger.Warning("Node name sanitized. {nodeId} {nodeKind} {nodeName} {sanitizedName}",
                new object[] { node.NodeId, node.Kind, node.Name, sanitizedName });
        }
    }
}
