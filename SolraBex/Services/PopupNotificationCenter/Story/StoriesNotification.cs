/*
 * Delighter notification carrying one or more stories, built in code or read from JSON through
 * StoriesNotificationJsonConverter. It stays out of the status popup and allows several live
 * instances. It never auto-elapses, even with an expiration, so it leaves the center only through
 * an explicit elapse. Its intent opens one story when given a StoryInfo and the stories page
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Story
{
    [ExcludeFromCodeCoverage]
    [JsonConverter(typeof(StoriesNotificationJsonConverter))]
    public class StoriesNotification : NotificationBase
    {
        public override bool IsDismissible => false;

        public override bool IsDelighter => true;

        public override bool AllowMultiple => true;

        /// <summary>
        /// Because this is false, Publish marks the notification read immediately and skips unread
        /// events and delighter counting.
        /// </summary>
        public override bool IsForStatusPopup => false;

        /// <summary>
        /// Overrides the expiration-based default, so Publish starts no timer for this type.
        /// </summary>
        public override bool CanAutoElapse => false;

        [CanBeNull]
        public IEnumerable<StoryInfo> StoryInfos { get; }

        public StoriesNotification([NotNull] IEnumerable<StoryInfo> storyInfos, [CanBeNull] DateTimeOffset? expiration, string id = null)
            : base(NotificationType.Story, expiration, id)
        {
            if (storyInfos == null)
            {
                throw new ArgumentNullException(nameof(storyInfos));
            }

            StoryInfos = storyInfos;
        }

        public StoriesNotification([NotNull] StoryInfo storyInfo, [CanBeNull] DateTimeOffset? expiration, string id = null)
            : base(NotificationType.Story, expiration, id)
        {
            if (storyInfo == null)
            {
                throw new ArgumentNullException(nameof(storyInfo));
            }

            // StoryInfos has not been assigned earlier in this constructor, so it is null here and
            // the FromSingle branch is taken.
            StoryInfos = StoryInfos == null ? storyInfo.FromSingle() : StoryInfos.Concat(storyInfo.FromSingle());
        }

        [NotNull]
        public override UserIntentEvent CreateIntent([CanBeNull] object parameter)
        {
            // Any argument that isn't a StoryInfo, including null, falls back to the general
            // stories link.
            var storyDataToken = parameter as StoryInfo;
            if (storyDataToken == null)
            {
                return new LaunchCloudDriveLinkIntent(CloudDriveLink.Stories) ??
                       throw new InvalidOperationException("Unable to proceed due to (new LaunchCloudDriveLinkIntent(CloudDriveLink.Stories)) being null at runtime.");
            }

            return new LaunchCloudDriveLinkIntent(CloudDriveLink.GetStoryLink(storyDataToken)) ??
                   throw new InvalidOperationException("Unable to proceed due to (new LaunchCloudDriveLinkIntent(CloudDriveLink.GetStoryLink(storyDataToken))) being null at runtime.");
        }
    }
}
