/*
 * Maps an error body carrying a code, a log reference and a message, plus a nested info object
 * whose parentId holds the parent id the error refers to. Info is a reference type, so it stays
 * null when the JSON omits it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class InvalidParentErrorDetails
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("logref")]
        public string LogRef { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("info")]
        public InvalidParentInfo Info { get; set; }

        [ExcludeFromCodeCoverage]
        public class InvalidParentInfo
        {
            [JsonProperty("parentId")]
            public string ParentId { get; set; }
        }
    }
}
