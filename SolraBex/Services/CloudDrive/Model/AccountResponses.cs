using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// Storage of the account in bytes; the names are the JSON names.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public class GetQuotaResponse
    {
        public long quota { get; set; }

        public long available { get; set; }

        public List<string> plans { get; set; }

        public List<Benefit> benefits { get; set; }
    }

    /// <summary>
    /// Usage per content type; nothing in the app reads its fields.
    /// </summary>
    public class GetUsageResponse
    {
    }

    /// <summary>
    /// The account's subscriptions; nothing in the app reads its fields.
    /// </summary>
    public class GetSubscriptionsResponse
    {
    }

    public class GetPreferencesResponse
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("recognitionEnabled")]
        public bool RecognitionEnabled { get; set; }

        [JsonProperty("avatarNodeId")]
        public string AvatarNodeId { get; set; }
    }

    /// <summary>
    /// Registers this device as an upload source; the names are the JSON names.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public class SetupSourceRequest
    {
        public string customerId { get; set; }

        public string deviceClass { get; set; }

        public string deviceFriendlyName { get; set; }

        public string devicePlatform { get; set; }

        public string deviceSerialNumber { get; set; }

        public string osVersion { get; set; }

        public string sourceApplicationName { get; set; }

        public string sourceVersion { get; set; }
    }

    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public class SetupSourceResponse
    {
        public string sourceId { get; set; }
    }

    /// <summary>
    /// Where the bytes of a file can be fetched (a signed address needing no credentials).
    /// </summary>
    public class RecipeResponse
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
