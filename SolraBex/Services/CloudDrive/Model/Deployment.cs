/*
 * Holds two URLs read from JSON; Required.Always makes Newtonsoft throw if downloadUrl or
 * manifestUrl is missing or null, and SourceUrl is filled from the downloadUrl key.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class Deployment
    {
        [JsonProperty(PropertyName = "downloadUrl", Required = Required.Always)]
        public string SourceUrl { get; set; }

        [JsonProperty(PropertyName = "manifestUrl", Required = Required.Always)]
        public string ManifestUrl { get; set; }
    }
}
