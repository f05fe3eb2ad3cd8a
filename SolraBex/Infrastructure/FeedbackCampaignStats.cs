using System;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Simple helper class holding the current feedback campaign's frequency and decay dates.
    /// </summary>
    public class FeedbackCampaignStats
    {
        /// <summary>
        /// Holds plain counters and the last shown date; no range checks, so callers keep them
        /// non-negative.
        /// </summary>
        public FeedbackCampaignStats(int eventsIgnored, int timesShown, DateTimeOffset lastDateShown)
        {
            EventsIgnored = eventsIgnored;
            TimesShown = timesShown;
            LastDateShown = lastDateShown;
        }

        public int EventsIgnored { get; set; }
        public int TimesShown { get; set; }
        public DateTimeOffset LastDateShown { get; set; }
    }
}
