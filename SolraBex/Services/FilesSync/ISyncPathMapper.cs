using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Converts cloud nodes to local and cloud paths under BasePath.
    /// </summary>
    public interface ISyncPathMapper
    {
        string BasePath { get; }
        
        [ItemCanBeNull]
        Task<Node> GetParentNode(string path);

        /// <summary>
        /// Maps the node to its local file path
        /// </summary>
        string GetLocalPath(Node node, PathNodeList parents);

        /// <summary>
        /// Maps the node to its local file path
        /// </summary>
        Task<string> GetLocalPath(Node node);

        /// <summary>
        /// Maps the node to its cloud path
        /// </summary>
        string GetCloudPath(Node node, PathNodeList parents, string separator = "/");
        
        /// <summary>
        /// Maps the node to its cloud path
        /// </summary>
        Task<string> GetCloudPath(Node node, string separator = "/");
    }
}
