/*
 * Adds a selection flag and a parent node id to a cloud drive node, with a record mapper type
 * named in an attribute.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using SQLite;


namespace Amazon.CloudDrive.Services.FilesSync
{
    [ExcludeFromCodeCoverage]
    [TableMapper(typeof(SelectiveSyncNodeRecordMapper))]
    public class SelectiveSyncNode : Node
    {
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// Defaults to null until assigned.
        /// </summary>
        public string ParentNodeId { get; set; }
    }
}
