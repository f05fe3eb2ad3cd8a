namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using JetBrains.Annotations;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A kill-switch file: a "Default" section and per-region sections (keyed by the customer's
    /// region) with DialUpValue, Message, Information and Link; a region key overrides the default.
    /// </summary>
    public class KillSettings
    {
        private const string DefaultKey = "Default";
        private readonly JToken _default;
        private readonly JToken _region;

        public KillSettings([CanBeNull] JObject json, [NotNull] string customerRegion)
        {
            if (customerRegion == null)
            {
                throw new ArgumentNullException(nameof(customerRegion));
            }
            _default = json?[DefaultKey];
            _region = json?[customerRegion];
            // No dial-up value cuts off nobody: device values are never below 0.
            DialUpValue = Read<int?>("DialUpValue") ?? 0;
        }

        /// <summary>
        /// Devices whose dial-up value is below this are switched off.
        /// </summary>
        public int DialUpValue { get; }

        [NotNull]
        public KillMessageSettings GetRegionalKillMessageSettings([NotNull] KillMessageSettings fallback)
        {
            if (fallback == null)
            {
                throw new ArgumentNullException(nameof(fallback));
            }
            return new KillMessageSettings
            {
                Message = Read<string>("Message") ?? fallback.Message,
                Information = Read<string>("Information") ?? fallback.Information,
                Link = Read<string>("Link") ?? fallback.Link
            };
        }

        private T Read<T>(string key)
        {
            var token = _region?[key] ?? _default?[key];
            return token == null || token.Type == JTokenType.Null ? default(T) : token.ToObject<T>();
        }
    }
}
