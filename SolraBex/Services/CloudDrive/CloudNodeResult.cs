// ReSharper disable once CheckNamespace
namespace Amazon.CloudDrive.Services.CloudDrive
{
    using JetBrains.Annotations;
    using Model;

    /// <summary>
    /// Read-only holder of a node outcome: the cloud node, its id, the raw HTTP response and an
    /// overwrite flag. Every constructor argument is optional and defaults to null or false.
    /// </summary>
    public class CloudNodeResult
    {
        public CloudNodeResult([CanBeNull] Node cloudNode = default, bool overwrite = default, [CanBeNull] string nodeId = default, [CanBeNull] AmazonHttpResponse<Node> response = default)
        {
            CloudNode = cloudNode;
            NodeId = nodeId;
            Response = response;
            Overwrite = overwrite;
        }

        public Node CloudNode { get; }

        public AmazonHttpResponse<Node> Response { get; }

        public bool Overwrite { get; }

        public string NodeId { get; }
    }
}
