/*
 * JSON model for a photo collection. It carries identifiers, name, type, cover photo, owner, its
 * PhotoNode list and date range details.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public class PhotoCollectionResponse
    {
        [JsonProperty(PropertyName = "collectionType")]
        public string CollectionType { get; set; }

        [JsonProperty(PropertyName = "coverPhoto")]
        public string CoverPhoto { get; set; }

        /// <summary>
        /// The dates, TotalCount and Year are nullable. A missing JSON field therefore deserialises
        /// to null rather than to a default value such as 0 or DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "creationDate")]
        public DateTimeOffset? CreationDate { get; set; }

        [JsonProperty(PropertyName = "endDate")]
        public DateTimeOffset? EndDate { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Null when the reply has no "nodes" array, not an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "nodes")]
        public List<PhotoNode> Nodes { get; set; }

        [JsonProperty(PropertyName = "ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty(PropertyName = "startDate")]
        public DateTimeOffset? StartDate { get; set; }

        [JsonProperty(PropertyName = "totalCount")]
        public long? TotalCount { get; set; }

        [JsonProperty(PropertyName = "year")]
        public long? Year { get; set; }
    }
}
