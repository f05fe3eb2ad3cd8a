/*
 * Maps between cloud node ids, local paths and cloud path segments, and resolves a list of
 * segments to a backup destination node.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules
{
    public interface IBackupPathMapper
    {
        Task<IEnumerable<string>> GetCloudPathSegmentsFromNodeId(string nodeId);

        IEnumerable<string> GetSuggestedCloudPathSegmentsForLocalPath(string localPath);

        /// <summary>
        /// fromNodeId is optional and may be null, and throwOnFailure defaults to false.
        /// </summary>
        Task<Node> GetOrCreateBackupDestination(IEnumerable<string> cloudPathSegments, [CanBeNull] string fromNodeId = null,
            bool throwOnFailure = false);
    }
}
