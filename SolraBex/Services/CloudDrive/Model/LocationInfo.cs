/*
 * Holds location fields read from JSON: country, city, state, state code and a country code.
 * Newtonsoft fills each property from its camel-case JSON name.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public sealed class LocationInfo
    {
        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("countryIso3Code")]
        public string CountryIso3Code { get; set; }

        [JsonProperty("stateCode")]
        public string StateCode { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}
