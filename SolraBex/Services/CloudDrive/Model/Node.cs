/*
 * Models a node both as Newtonsoft deserializes it from service JSON and as a row of the local
 * database. The three list properties are backed by Lazy wrappers. JSON and code assignments go
 * through the setters, which wrap the given list. The table mapper can instead set the Lazy
 * properties directly, so a stored list is built only when first read. Nodes are handed around as
 * plain mutable objects, and no member checks the values it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database.CloudDrive;
using Newtonsoft.Json;
using SQLite;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// A file, folder or asset as the service returns it, and the row of the nodes table (stored
    /// through NodeRecordMapper, which flattens the nested properties into columns; hence the
    /// nested property objects start out non-null).
    /// </summary>
    [TableMapper(typeof(NodeRecordMapper))]
    public class Node
    {
        [JsonProperty("id")]
        public string NodeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>One of <see cref="NodeKind"/>.</summary>
        [JsonProperty("kind")]
        public string Kind { get; set; }

        /// <summary>One of <see cref="NodeStatus"/>.</summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The setter wraps the list in a Lazy that just returns it, so a set list and a
        /// mapper-filled one are read the same way. The getter returns null while LazyParents is
        /// null, and reading it forces the Lazy.
        /// </summary>
        [JsonProperty("parents")]
        public List<string> Parents
        {
            get => LazyParents?.Value;
            set => LazyParents = new Lazy<List<string>>(() => value);
        }

        /// <summary>Filled by the table mapper, so the JSON column is only parsed when read.</summary>
        [JsonIgnore]
        public Lazy<List<string>> LazyParents { get; set; }

        /// <summary>
        /// Works like Parents: the value is kept in LazyLabels, and the getter gives null when no
        /// Lazy was set.
        /// </summary>
        [JsonProperty("labels")]
        public List<string> Labels
        {
            get => LazyLabels?.Value;
            set => LazyLabels = new Lazy<List<string>>(() => value);
        }

        [JsonIgnore]
        public Lazy<List<string>> LazyLabels { get; set; }

        /// <summary>
        /// Works like Parents, through LazyChildAssetTypeInfo.
        /// </summary>
        [JsonProperty("childAssetTypeInfo")]
        public List<AssetProperties> ChildAssetTypeInfo
        {
            get => LazyChildAssetTypeInfo?.Value;
            set => LazyChildAssetTypeInfo = new Lazy<List<AssetProperties>>(() => value);
        }

        [JsonIgnore]
        public Lazy<List<AssetProperties>> LazyChildAssetTypeInfo { get; set; }

        [JsonProperty("contentProperties")]
        public ContentProperties ContentProperties { get; set; } = new ContentProperties();

        [JsonProperty("clientProperties")]
        public ClientProperties ClientProperties { get; set; } = new ClientProperties();

        [JsonProperty("assetProperties")]
        public AssetProperties AssetProperties { get; set; } = new AssetProperties();

        /// <summary>
        /// Unlike the other property objects, this one has no initializer and stays null unless the
        /// JSON or the caller sets it, so readers must check for null.
        /// </summary>
        [JsonProperty("collectionProperties")]
        public CollectionProperties CollectionProperties { get; set; }

        [JsonProperty("settings")]
        public NodeSettings Settings { get; set; } = new NodeSettings();

        [JsonProperty("isRoot")]
        public bool IsRoot { get; set; }

        [JsonProperty("isShared")]
        public bool IsShared { get; set; }

        [JsonProperty("restricted")]
        public bool Restricted { get; set; }

        [JsonProperty("protectedFolder")]
        public bool ProtectedFolder { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("createdDate")]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty("modifiedDate")]
        public DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("eTagResponse")]
        public string ETagResponse { get; set; }

        /// <summary>One of <see cref="NodePurgeReason"/>; set only on purged nodes.</summary>
        [JsonProperty("purgeReason")]
        public string PurgeReason { get; set; }

        /// <summary>
        /// Returns null when Parents is null or empty; for parents ["A", "B"] it gives "A".
        /// </summary>
        public string GetFirstParent() => Parents?.FirstOrDefault();

        /// <summary>
        /// A Kind of k, id 7, name a.jpg and status s give "k 7 'a.jpg' (s)".
        /// </summary>
        public override string ToString() => $"{Kind} {NodeId} '{Name}' ({Status})";
    }
}
