/*
 * Builds one Json.NET settings object and installs it both as JsonConvert's default and as a Splat
 * locator constant, so both paths use the same serialization rules.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Splat;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public static class JsonConvertConfig
    {
        /// <summary>
        /// Property names are camelCased and date-like strings parse to DateTimeOffset. Unknown
        /// JSON members and reference loops are skipped instead of failing, and no type names are
        /// read or written.
        /// </summary>
        private static readonly JsonSerializerSettings _settings =
            new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ",
                DateParseHandling = DateParseHandling.DateTimeOffset,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None
            };

        public static void Configure()
        {
            JsonConvert.DefaultSettings = () => _settings;
            Locator.CurrentMutable.RegisterConstant(_settings, typeof(JsonSerializerSettings));
        }
    }
}
