/*
 * Stores two dates per trigger in customer settings: when it last succeeded and when its repeat
 * campaign ends. TriggerSucceeded records the current time and, on the first success, sets the end
 * date to now plus the campaign length. CanRepeat allows a repeat when no success was ever
 * recorded, or when the repeat period has passed and the end date has not.
 */
using System;
using System.Collections.Generic;

using Amazon.CloudDrive.Helpers;

using NullGuard;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class PersistedRepeatableTriggerState
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ConditionalEventHandlerKey _previousDateShownKey;
        private readonly ConditionalEventHandlerKey _finalDateShownKey;
        private readonly TimeSpan _repeatPeriod;
        private readonly TimeSpan _timeFromFirstSuccessToFinal;
        private readonly IClock _clock;

        public PersistedRepeatableTriggerState(
            ICustomerSettings customerSettings,
            ConditionalEventHandlerKey previousDateShownKey,
            ConditionalEventHandlerKey finalDateShownKey,
            TimeSpan repeatPeriod,
            TimeSpan timeFromFirstSuccessToFinal,
            IClock clock)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (clock == null)
            {
                throw new ArgumentNullException(nameof(clock));
            }

            _customerSettings = customerSettings;
            _previousDateShownKey = previousDateShownKey;
            _finalDateShownKey = finalDateShownKey;
            _repeatPeriod = repeatPeriod;
            _timeFromFirstSuccessToFinal = timeFromFirstSuccessToFinal;
            _clock = clock;
        }

        public void TriggerSucceeded()
        {
            // The dictionary is read, changed, and then assigned back, so the settings setter
            // receives the updated entries.
            var satisfied = _customerSettings.SatisfiedConditonalEventHandlers;
            var now = _clock.Now;
            satisfied[_previousDateShownKey] = now;

            SetFinalDateIfNotExist(satisfied, now);
            _customerSettings.SatisfiedConditonalEventHandlers = satisfied;
        }

        /// <summary>
        /// An existing end date is left untouched, so later successes never extend the campaign.
        /// </summary>
        private void SetFinalDateIfNotExist(IDictionary<ConditionalEventHandlerKey, DateTimeOffset> satisfied, DateTimeOffset now)
        {
            if (satisfied.ContainsKey(_finalDateShownKey) == false)
            {
                var endOfCampaignDate = now.Add(_timeFromFirstSuccessToFinal);
                satisfied[_finalDateShownKey] = endOfCampaignDate;
            }
        }

        public bool CanRepeat()
        {
            var satisfied = _customerSettings.SatisfiedConditonalEventHandlers;
            // No success has been recorded yet, so the trigger may fire without any date check.
            if (satisfied.ContainsKey(_previousDateShownKey) == false)
            {
                return true;
            }

            var lastDateShown = satisfied[_previousDateShownKey];
            var nextAvailableDate = lastDateShown.Add(_repeatPeriod);

            // Write the final date if not exists. Do this every time that the method is called to ensure the data will be saved before the final date.
            SetFinalDateIfNotExist(satisfied, _clock.Now);
            var endOfCampaignDate = satisfied[_finalDateShownKey];

            var now = _clock.Now;
            // Example: first and last shown on day 0, a 7-day period and a 30-day campaign. On day
            // 5 this returns false, on day 10 true, and on day 31 false. Both bounds are
            // inclusive.
            return endOfCampaignDate >= now && nextAvailableDate <= now;
        }
    }
}
