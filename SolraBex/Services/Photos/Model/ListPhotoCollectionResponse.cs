/*
 * One page of photo collections deserialised from JSON. It includes the nextToken string, and
 * TotalCount stays null when the "totalCount" field is missing.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    [ExcludeFromCodeCoverage]
    public class ListPhotoCollectionResponse
    {
        [JsonProperty(PropertyName = "collections")]
        public List<PhotoCollectionResponse> Collections { get; set; }

        [JsonProperty(PropertyName = "nextToken")]
        public string NextToken { get; set; }

        [JsonProperty(PropertyName = "totalCount")]
        public long? TotalCount { get; set; }
    }
}
