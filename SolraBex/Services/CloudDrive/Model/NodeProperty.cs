/*
 * Plain record of four strings linking a node id and owner to one key/value pair, with no JSON
 * attributes or logic.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Infrastructure.Json;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class NodeProperty
    {
        public string NodeId { get; set; }

        public string Owner { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
