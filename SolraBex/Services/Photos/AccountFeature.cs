/*
 * Turns account feature entries into typed values. AccountFeature holds a feature name and a
 * feature state. It gets them either directly or by parsing an AccountFeatureResponse through the
 * static parsers in AccountFeatureExtensions. Each parser compares the raw wire string exactly
 * against a fixed set of constants and returns the matching enum member. A string that matches
 * nothing is logged as an error through App.Logger and returned as Unknown instead of throwing. A
 * null string always throws.
 */
namespace Amazon.CloudDrive.Services.Photos
{
    using System;
    using CloudDrive.Model;
    using Model;

    public struct AccountFeature
    {
        /// <summary>
        /// Throws on a null response. A null name or state inside it throws from the parsers, while
        /// an unrecognised string becomes Unknown.
        /// </summary>
        public AccountFeature(AccountFeatureResponse response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));

            FeatureName = AccountFeatureExtensions.GetAccountFeatureName(response.FeatureName);
            FeatureState = AccountFeatureExtensions.GetAccountFeatureState(response.FeatureState);
        }

        public AccountFeature(AccountFeatureName name, AccountFeatureState state)
        {
            FeatureName = name;
            FeatureState = state;
        }

        public AccountFeatureName FeatureName { get; }

        public AccountFeatureState FeatureState { get; }
    }

    public static class AccountFeatureExtensions
    {
        /// <summary>
        /// Wire values for feature names. The switch matches them case-sensitively and character
        /// for character, so "Carousel" or " carousel" does not map to Carousel.
        /// </summary>
        private const string AmazonPrints = "amazon_prints";
        private const string BasicSearch = "basic_search";
        private const string BulkFaceManagement = "bulk_face_management";
        private const string Carousel = "carousel";
        private const string DevicePersonalization = "device_personalization";
        private const string EnhancedSearch = "enhanced_search";
        private const string ExpeditedShipping = "expedited_shipping";
        private const string FaceManagement = "face_management";
        private const string FamilyArchive = "family_archive";
        private const string Groups = "groups";
        private const string GroupsInvitation = "groups_invitation";
        private const string Stories = "stories";
        private const string ThisDay = "this_day";
        private const string ThisDayCollage = "this_day_collage";
        private const string Upsell = "upsell";
        private const string VoiceSearch = "voice_search";
        /// <summary>
        /// Wire values for feature states. They are matched only by GetAccountFeatureState, apart
        /// from the name values.
        /// </summary>
        private const string Enabled = "enabled";
        private const string Hidden = "hidden";
        private const string Disabled = "disabled";

        /// <summary>
        /// Maps a known name to its enum member, e.g. "this_day_collage" gives ThisDayCollage. Null
        /// throws ArgumentNullException. Any other string falls out of the switch to the error log
        /// and returns Unknown.
        /// </summary>
        public static AccountFeatureName GetAccountFeatureName(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));

            if (name != null)
            {
                switch (name)
                {
                    case AmazonPrints:
                        return AccountFeatureName.AmazonPrints;
                    case BasicSearch:
                        return AccountFeatureName.BasicSearch;
                    case BulkFaceManagement:
                        return AccountFeatureName.BulkFaceManagement;
                    case Carousel:
                        return AccountFeatureName.Carousel;
                    case DevicePersonalization:
                        return AccountFeatureName.DevicePersonalization;
                    case EnhancedSearch:
                        return AccountFeatureName.EnhancedSearch;
                    case ExpeditedShipping:
                        return AccountFeatureName.ExpeditedShipping;
                    case FaceManagement:
                        return AccountFeatureName.FaceManagement;
                    case FamilyArchive:
                        return AccountFeatureName.FamilyArchive;
                    case Groups:
                        return AccountFeatureName.Groups;
                    case GroupsInvitation:
                        return AccountFeatureName.GroupsInvitation;
                    case Stories:
                        return AccountFeatureName.Stories;
                    case ThisDay:
                        return AccountFeatureName.ThisDay;
                    case ThisDayCollage:
                        return AccountFeatureName.ThisDayCollage;
                    case Upsell:
                        return AccountFeatureName.Upsell;
                    case VoiceSearch:
                        return AccountFeatureName.VoiceSearch;
                    default:
                        break;
                }
            }
            
            // Reached only when no case matched. The mismatch is logged rather than thrown, so one
            // unexpected feature name does not fail parsing of the rest.
            App.Logger.Error($"Account Feature '{name}' not a valid AccountFeatureName.");
            return AccountFeatureName.Unknown;
        }

        /// <summary>
        /// Uses the same scheme as GetAccountFeatureName for the states enabled, hidden and
        /// disabled. For example, "Enabled" with a capital letter is logged and yields Unknown.
        /// </summary>
        public static AccountFeatureState GetAccountFeatureState(string state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));

            if (state != null)
            {
                switch (state)
                {
                    case Enabled:
                        return AccountFeatureState.Enabled;
                    case Hidden:
                        return AccountFeatureState.Hidden;
                    case Disabled:
                        return AccountFeatureState.Disabled;
                    default:
                        break;
                }
            }

            App.Logger.Error($"{state} not a valid AccountFeatureState.");
            return AccountFeatureState.Unknown;
        }
    }
}
