/*
 * Declares a service for photo notifications and the enums for cover layouts, account feature
 * names and feature states. The IDelighterService methods are marked CanBeNull, so the returned
 * Task itself may be null. Awaiting a null Task throws, so check it first.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos
{
    public interface IDelighterService
    {
        [CanBeNull] Task<ThisDayNotification> GetThisDayNotification();
        [CanBeNull] Task<StoriesNotification> GetStoriesNotification();
    }

    public enum CoverType
        {
            Single,
            Left,
            Right,
            TopRight,
            BottomRight
        }

    public enum AccountFeatureName
    {
        AmazonPrints,
        BasicSearch,
        BulkFaceManagement,
        Carousel,
        DevicePersonalization,
        EnhancedSearch,
        ExpeditedShipping,
        FaceManagement,
        FamilyArchive,
        Groups,
        GroupsInvitation,
        Stories,
        ThisDay,
        ThisDayCollage,
        Upsell,
        VoiceSearch,
        /// <summary>
        /// Unknown is last, not 0. default(AccountFeatureName) is therefore AmazonPrints, not
        /// Unknown.
        /// </summary>
        Unknown
    }

    public enum AccountFeatureState
    {
        Hidden,
        Enabled,
        Disabled,
        /// <summary>
        /// Unknown is not 0 here either, so default(AccountFeatureState) is Hidden.
        /// </summary>
        Unknown
    }
}
