/*
 * Decides when to show a feedback campaign and keeps the per-campaign counts that drive that
 * decision. RequestFeedback maps a trigger to a campaign and runs the ShouldShowView gates; if all
 * of them pass, it records an opened metric and shows the view. SendFeedback and Cancel record
 * metrics and count the campaign as shown, which also restarts the shared interval between
 * campaigns. All counts are read and written back through IFeedbackCampaignInteractions.
 */
namespace Amazon.CloudDrive.Services.Feedback
{
    using System;
    using System.Reactive.Subjects;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Intervals;
    using Amazon.CloudDrive.UI.Feedback;
    using JetBrains.Annotations;
    using Serilog;
    using System.Linq;
    using Amazon.CloudDrive.Infrastructure;

    public class FeedbackService : IFeedbackService
    {
        private const string ValidLanguageCode = "en";
        private const string FeedbackCancelledPageName = "FeedbackCancelled";
        private const string FeedbackOpenedPageName = "FeedbackOpened";

        private readonly IFeedbackCampaignInteractions _feedbackCampaignInteractions;
        private readonly IClock _clock;
        private readonly ILogger _log;
        private readonly IFeedbackViewService _feedbackViewService;
        private readonly IFeedbackCampaignSettings _feedbackCampaignSettings;
        private readonly IAppSettings _appSettings;
        private readonly IAppInfo _appInfo;
        private readonly ILocalization _localization;

        public FeedbackService([NotNull] IFeedbackCampaignInteractions feedbackCampaignInteractions,
            [NotNull] IClock clock,
            [NotNull] ILogger log,
            [NotNull] IFeedbackViewService feedbackViewService,
            [NotNull] IFeedbackCampaignSettings feedbackCampaignSettings,
            [NotNull] IAppSettings appSettings,
            [NotNull] IAppInfo appInfo,
            [NotNull] ILocalization localization)
        {
            _feedbackCampaignInteractions = feedbackCampaignInteractions;
            _clock = clock;
            _log = log;
            _feedbackViewService = feedbackViewService;
            _feedbackCampaignSettings = feedbackCampaignSettings;
            _appSettings = appSettings;
            _appInfo = appInfo;
            _localization = localization;
        }

        /// <summary>
        /// The finally block records the interaction even when the metric call throws, so a
        /// submitted rating still counts as a showing and restarts the interval between campaigns.
        /// </summary>
        public void SendFeedback(FeedbackResult feedbackResult)
        {
            var campaignName = feedbackResult.Campaign.Name;
            try
            {
                App.AddBusinessMetric(BusinessMetrics.FeedbackResult, feedbackResult.Rating, campaignName);
            }
            catch (Exception ex)
            {
                _log.Error(ex, string.Format("Send feedback failed for campaign:{0}, rating: {1}", campaignName, feedbackResult.Rating));
            }
            finally
            {
                SaveCampaignInteraction(feedbackResult.Campaign, _clock.Now, false);
            }
        }

        public void RequestFeedback([NotNull] string campaignTrigger)
        {
            FeedbackCampaign feedbackCampaign;
            // A trigger with no configured campaign is ignored, with no metric and no stored
            // change.
            if (!_feedbackCampaignSettings.Campaigns.TryGetValue(campaignTrigger, out feedbackCampaign)) return;

            if (ShouldShowView(feedbackCampaign))
            {
                // Showing the view does not raise TimesShown here; only SendFeedback or Cancel
                // record a showing.
                App.AddBusinessMetric(BusinessMetrics.FeedbackResult, 1, feedbackCampaign.Name, FeedbackOpenedPageName);
                _feedbackViewService.Show(feedbackCampaign);
            }
        }

        /// <summary>
        /// Only the last gate writes state, so an ignored event is counted only after the enabled,
        /// language, interval and customer gates pass. With NumEventsToIgnore 2, fresh stats and
        /// MaxRepeatCount above zero, the first two qualifying requests are recorded as ignored and
        /// the third shows the view.
        /// </summary>
        private bool ShouldShowView(FeedbackCampaign campaign)
        {
            if (!_appSettings.FeedbackCampaignsEnabled) return false;
            if (!IsValidLanguageCode()) return false;
            if (!HasIntervalElapsed()) return false;
            if (!IsCustomerEligible(campaign)) return false;
            if (!IsCampaignEligible(campaign))
            {
                SaveCampaignInteraction(campaign, _clock.Now, true);
                return false;
            }
            return true;
        }

        private bool IsCampaignEligible(FeedbackCampaign campaign)
        {
            var currentDate = _clock.Now;
            var campaignDateRange = new Range<DateTimeOffset>(campaign.StartDate, campaign.EndDate);
            // A request outside the campaign's start and end dates also counts as an ignored event
            // through ShouldShowView.
            if (!currentDate.IsWithinRange(campaignDateRange))
            {
                return false;
            }

            var campaignId = campaign.Id;
            FeedbackCampaignStats campaignStats;
            _feedbackCampaignInteractions.LatestInteraction.TryGetValue(campaignId, out campaignStats);
            // A campaign never seen before starts with zero showings and zero ignored events.
            if (campaignStats == null)
            {
                campaignStats = new FeedbackCampaignStats(0, 0, DateTimeOffset.MinValue);
                _feedbackCampaignInteractions.LatestInteraction[campaignId] = campaignStats;
            }

            // With MaxRepeatCount 1, one submitted or cancelled showing makes TimesShown 1, and
            // the campaign is rejected from then on.
            if (campaignStats.TimesShown >= campaign.MaxRepeatCount) return false;

            // Blocks until enough ignored events have built up; nothing in this class resets that
            // count.
            if (campaignStats.EventsIgnored < campaign.NumEventsToIgnore) return false;

            return true;
        }

        private bool IsValidLanguageCode()
        {
            // Uses Contains on the culture value rather than an exact match.
            return _localization.Culture.Contains(ValidLanguageCode);
        }

        private bool IsCustomerEligible(FeedbackCampaign campaign)
        {
            var dialup = _appInfo.DeviceSerialId.ToDialupValue();
            // Only devices whose derived value is strictly below the campaign's DialUpValue take
            // part; equal values are excluded.
            return dialup < campaign.DialUpValue;
        }

        /// <summary>
        /// A cancel counts as a showing just like a submitted rating, so it also restarts the
        /// interval.
        /// </summary>
        public void Cancel([NotNull] FeedbackCampaign campaign)
        {
            App.AddBusinessMetric(BusinessMetrics.FeedbackResult, 1, campaign.Name, FeedbackCancelledPageName);
            SaveCampaignInteraction(campaign, _clock.Now, false);
        }

        /// <summary>
        /// Reads the stats dictionary, updates one entry and assigns the dictionary back so the
        /// setter receives the change. Ignored events only raise EventsIgnored and leave
        /// LastDateShown alone, though a brand-new entry starts with the given date either way.
        /// </summary>
        private void SaveCampaignInteraction(FeedbackCampaign campaign, DateTimeOffset date, bool ignoredEvent)
        {
            var timesShown = _feedbackCampaignInteractions.LatestInteraction;
            FeedbackCampaignStats campaignToUpdate;
            timesShown.TryGetValue(campaign.Id, out campaignToUpdate);
            if (campaignToUpdate == null) campaignToUpdate = new FeedbackCampaignStats(0, 0, date);

            if (ignoredEvent) campaignToUpdate.EventsIgnored += 1;
            else campaignToUpdate.TimesShown += 1;
            if (!ignoredEvent) campaignToUpdate.LastDateShown = date;

            timesShown[campaign.Id] = campaignToUpdate;
            _feedbackCampaignInteractions.LatestInteraction = timesShown;
        }

        /// <summary>
        /// With the last showing on day D and an interval of 30 days, the gate passes only strictly
        /// after D plus 30 days.
        /// </summary>
        private bool HasIntervalElapsed()
        {
            var intervalDeadline =
                LatestFeedbackInteractionDate()
                .AddDays(_feedbackCampaignSettings.IntervalBetweenFeedbackCampaignInDays);
            var now = _clock.Now;

            return now > intervalDeadline;
        }

        /// <summary>
        /// Takes the newest LastDateShown across all campaigns shown at least once, so entries with
        /// only ignored events never affect the interval. DefaultIfEmpty keeps Max from throwing
        /// when no campaign has been shown.
        /// </summary>
        private DateTimeOffset LatestFeedbackInteractionDate()
        {
            var latestInteraction =
                _feedbackCampaignInteractions
                .LatestInteraction
                .Values
                .Where(x => x.TimesShown > 0)
                .Select(i => i.LastDateShown)
                .DefaultIfEmpty(DateTimeOffset.MinValue)
                .Max();
            return latestInteraction;
        }
    }
}
