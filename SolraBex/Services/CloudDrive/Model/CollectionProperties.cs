/*
 * Carries a collection's cover entries, which Newtonsoft binds from the JSON "covers" array into
 * Cover objects.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class CollectionProperties
    {
        [JsonProperty("covers")]
        public Cover[] Covers { get; set; }
    }
}
