/*
 * Reads the feedback campaign config from the settings database, with defaults when nothing is
 * stored.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// The feedback campaign config (saved by FeedbackCampaignSettingsWorker), reloaded when the file changes.
    /// </summary>
    public class FeedbackCampaignSettings : ReloadSettingsOnChange, IFeedbackCampaignSettings
    {
        private readonly ISettingsDatabase _db;

        public FeedbackCampaignSettings([NotNull] ISettingsDatabase db)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            // Registers for changes so later reads see the reloaded file.
            SetupWatcher(_db);
        }

        /// <summary>
        /// The empty dictionary is the default when nothing is stored, and the ?? turns a stored
        /// null into an empty dictionary, so callers never get null.
        /// </summary>
        public IDictionary<string, FeedbackCampaign> Campaigns =>
            _db.AutoGet(new Dictionary<string, FeedbackCampaign>()) ?? new Dictionary<string, FeedbackCampaign>();

        /// <summary>
        /// 30 days when no value is stored.
        /// </summary>
        public int IntervalBetweenFeedbackCampaignInDays => _db.AutoGet(30);
    }
}
