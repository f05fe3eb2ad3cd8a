/*
 * Holds the node id, uuid and file id stored on a local item, and turns them into and out of JSON
 * under the names nodeId, uuid and fileId. Equals compares all three fields. UuidAndFileIdMatch
 * leaves out NodeId, so it can match an item that has changed nodes but kept its identity.
 */
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>What the sync engine stores on a local item: its node id, record uuid and file identity.</summary>
    [NullGuard.NullGuard(NullGuard.ValidationFlags.None)]
    public class FilesSyncRecordMetadata
    {
        /// <summary>
        /// All three fields are null, so Empty equals any other instance whose fields are all null.
        /// </summary>
        public static readonly FilesSyncRecordMetadata Empty = new FilesSyncRecordMetadata(null, null, null);

        [JsonConstructor]
        public FilesSyncRecordMetadata(string nodeId, string uuid, string fileId)
        {
            NodeId = nodeId;
            Uuid = uuid;
            FileId = fileId;
        }

        [JsonProperty("nodeId")]
        public string NodeId { get; }

        [JsonProperty("uuid")]
        public string Uuid { get; }

        [JsonProperty("fileId")]
        public string FileId { get; }

        public bool UuidAndFileIdMatch(FilesSyncRecordMetadata other)
        {
            // Fields are compared with string ==, so null matches null: two items with no uuid and
            // no file id match.
            return other != null && Uuid == other.Uuid && FileId == other.FileId;
        }

        public string Serialize() => JsonConvert.SerializeObject(this);

        public static FilesSyncRecordMetadata Deserialize(string value)
        {
            // When the text deserializes to null, as for the JSON literal null, Empty is returned
            // so callers never receive null.
            return JsonConvert.DeserializeObject<FilesSyncRecordMetadata>(value) ?? Empty;
        }

        public override bool Equals(object obj)
        {
            return obj is FilesSyncRecordMetadata other && NodeId == other.NodeId && UuidAndFileIdMatch(other);
        }

        /// <summary>
        /// The hash covers the same three fields that Equals compares.
        /// </summary>
        public override int GetHashCode() => (NodeId, Uuid, FileId).GetHashCode();

        public override string ToString() => Serialize();
    }
}
