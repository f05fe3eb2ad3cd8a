/*
 * JSON model for day content: a photo collection with count, maxResults and offset. Each of those
 * numbers becomes 0 when its field is missing.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public sealed class ThisDayContentResponse
    {
        [JsonProperty(PropertyName = "collection")]
        public PhotoCollectionResponse Collection { get; set; }

        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        [JsonProperty(PropertyName = "maxResults")]
        public int MaxResults { get; set; }

        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }
    }
}
