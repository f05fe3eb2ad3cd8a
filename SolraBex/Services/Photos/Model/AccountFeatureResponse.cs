/*
 * JSON models for the account features reply. AccountFeaturesResponse holds the "features" array
 * plus the onboarded and canInvite flags. Each AccountFeatureResponse keeps name and state as raw
 * strings for later parsing.
 */
namespace Amazon.CloudDrive.Services.Photos.Model
{
    using System.Diagnostics.CodeAnalysis;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    [ExcludeFromCodeCoverage]
    public class AccountFeaturesResponse
    {
        private IEnumerable<AccountFeature> _accountFeatures;

        [JsonProperty(PropertyName = "features")]
        public List<AccountFeatureResponse> ListAccountFeatures { get; set; }

        /// <summary>
        /// The Select query is stored on first read, but it is lazy. Each enumeration builds fresh
        /// AccountFeature values and logs unknown names again. If "features" was absent and the
        /// list is null, Select throws ArgumentNullException.
        /// </summary>
        public IEnumerable<AccountFeature> AccountFeatures => _accountFeatures ??
                                                              (_accountFeatures =
                                                                  ListAccountFeatures.Select(x =>
                                                                      new AccountFeature(x)));

        [JsonProperty(PropertyName = "onboarded")]
        public bool Onboarded { get; set; }

        [JsonProperty(PropertyName = "canInvite")]
        public bool CanInvite { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class AccountFeatureResponse
    {
        [JsonProperty(PropertyName = "name")]
        public string FeatureName { get; set; }

        [JsonProperty(PropertyName = "state")]
        public string FeatureState { get; set; }
    }
}
