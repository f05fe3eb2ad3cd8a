/*
 * Holds per-account service URLs for content, metadata, retail and thumbnails, along with region,
 * signup country and marketplace strings and a customerExists flag. No JsonProperty names are
 * given, so any mapping relies on these property names, and UsedImplicitly marks each member as
 * set implicitly rather than unused.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using Infrastructure.Json;
    using JetBrains.Annotations;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class GetEndpointsResponse
    {
        [UsedImplicitly]
        public string contentUrl { get; set; }

        [UsedImplicitly]
        public string countryAtSignup { get; set; }

        [UsedImplicitly]
        public bool customerExists { get; set; }

        [UsedImplicitly]
        public string marketplaceAtSignup { get; set; }

        [UsedImplicitly]
        public string metadataUrl { get; set; }

        [UsedImplicitly]
        public string region { get; set; }

        [UsedImplicitly]
        public string retailUrl { get; set; }

        [UsedImplicitly]
        public string thumbnailServiceUrl { get; set; }
    }
}
