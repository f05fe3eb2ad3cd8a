/*
 * One page of stories deserialised from JSON. It includes the nextToken string, and TotalCount
 * stays null when "totalCount" is absent.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public sealed class GetStoriesResponse
    {
        [JsonProperty(PropertyName = "stories")]
        public List<StoryResponse> Stories { get; set; }

        [JsonProperty(PropertyName = "nextToken")]
        public string NextToken { get; set; }

        [JsonProperty(PropertyName = "totalCount")]
        public long? TotalCount { get; set; }
    }
}
