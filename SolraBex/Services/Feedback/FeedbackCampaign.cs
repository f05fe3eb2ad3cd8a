using System;

namespace Amazon.CloudDrive.Services.Feedback
{
    /// <summary>
    /// One campaign of the feedback campaign config, keyed there by the trigger that asks for it.
    /// </summary>
    public class FeedbackCampaign
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        public int MaxRepeatCount { get; set; }
        public int NumEventsToIgnore { get; set; }
        /// <summary>
        /// Devices whose serial number dials up below this value take part.
        /// </summary>
        public uint DialUpValue { get; set; }

        public override string ToString() => $"FeedbackCampaign({Id}, {Name})";
    }
}
