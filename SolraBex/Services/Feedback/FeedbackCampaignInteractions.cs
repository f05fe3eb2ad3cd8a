/*
 * Exposes per-campaign feedback statistics, keyed by campaign id and stored in the settings
 * database. The constructor passes that database to SetupWatcher from the base class.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    using System.Collections.Generic;
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Infrastructure;
    using JetBrains.Annotations;

    public class FeedbackCampaignInteractions : ReloadSettingsOnChange, IFeedbackCampaignInteractions
    {
        private readonly ISettingsDatabase _db;
        public const string InteractionsFile = "feedback-campaign-interactions.json";

        public FeedbackCampaignInteractions([NotNull] ISettingsDatabase db)
        {
            _db = db;
            SetupWatcher(_db);
        }


        public IDictionary<string,FeedbackCampaignStats> LatestInteraction
        {
            get
            {
                // Passes a new empty dictionary to AutoGet as its default value.
                return _db.AutoGet(new Dictionary<string, FeedbackCampaignStats>());
            }
            set
            {
                // FeedbackService assigns its modified dictionary back through this setter after
                // each recorded interaction.
                _db.AutoSet(value);
            }
        }
    }
}
