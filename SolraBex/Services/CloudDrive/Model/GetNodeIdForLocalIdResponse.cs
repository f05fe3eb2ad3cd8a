/*
 * Reads the JSON key id into NodeId; the rename is done through JsonProperty.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class GetNodeIdForLocalIdResponse
    {
        [JsonProperty("id")]
        public string NodeId { get; set; }
    }
}
