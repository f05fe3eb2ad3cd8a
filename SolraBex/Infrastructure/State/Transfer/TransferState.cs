/*
 * Turns the transfer counts in Stats into what the UI shows: an aggregated state, a whole-number
 * completion percentage and a localized summary line. Each of these raises a change notification
 * when its value changes. Stats is created once and only updated in place by subclasses, so
 * EvaluateState must be called after each update to recompute the three derived values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Resources;
using Splat;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
    public abstract class TransferState : ReactiveLiteObject, ITransferState
    {
        private const string StatsSeparator = ", ";

        private AggregatedTransferState _aggregatedTransferState;
        private int _percentageCompleted;
        private string _statsSummary;

        protected TransferState()
        {
            Stats = new TransferStats();
            // Preparing holds only until the first EvaluateState, which never sets it again.
            State = AggregatedTransferState.Preparing;
        }

        public ITransferStats Stats { get; }

        public AggregatedTransferState State
        {
            get => _aggregatedTransferState;
            private set => this.RaiseAndSetIfChanged(ref _aggregatedTransferState, value);
        }

        public int PercentageCompleted
        {
            get => _percentageCompleted;
            private set => this.RaiseAndSetIfChanged(ref _percentageCompleted, value);
        }

        public string StatsSummary
        {
            get => _statsSummary;
            private set => this.RaiseAndSetIfChanged(ref _statsSummary, value);
        }

        public virtual void EvaluateState()
        {
            // The branches are checked in order; for example, completed 3, remaining 0 and failed
            // 1 fails the first test and lands on CompletedWithFailures.
            if (Stats.CompletedCount > 0 &&
                Stats.RemainingCount == 0 &&
                Stats.FailedCount == 0)
            {
                State = AggregatedTransferState.Completed;
            }
            else if (Stats.FailedCount > 0 &&
                     Stats.RemainingCount == 0 &&
                     Stats.CompletedCount > 0)
            {
                State = AggregatedTransferState.CompletedWithFailures;
            }
            else if (Stats.RemainingCount > 0 &&
                     Stats.FailedCount == 0)
            {
                // Any remaining items make the state in progress whatever the completed count is;
                // failures only choose between the two in-progress variants.
                State = AggregatedTransferState.InProgress;
            }
            else if (Stats.RemainingCount > 0 &&
                     Stats.FailedCount > 0)
            {
                State = AggregatedTransferState.InProgressWithFailures;
            }
            else if (Stats.FailedCount > 0 &&
                     Stats.RemainingCount == 0 &&
                     Stats.CompletedCount == 0)
            {
                State = AggregatedTransferState.Failed;
            }
            else
            {
                // Reached, for example, when the completed, remaining and failed counts are all
                // zero.
                State = AggregatedTransferState.Unknown;
            }

            // Floor rounds down, so 2 completed of 3 gives 66.67 and then 66, and 100 appears only
            // once completed reaches the total; a zero total gives 0 instead of dividing by zero.
            var percentageCompleted = Stats.TotalCount == 0
                ? 0
                : Math.Floor(((double)Stats.CompletedCount / Stats.TotalCount) * 100);

            // Clamping keeps the value within 0 to 100 even when the counts disagree, for example
            // when completed exceeds the total.
            PercentageCompleted = (int)Math.Max(Math.Min(percentageCompleted, 100), 0);
            StatsSummary = GetStatsSummary(Stats);
        }

        /// <summary>
        /// Builds the summary from the non-zero counts only, in the order completed, remaining,
        /// failed. For example, completed 1, remaining 4 and failed 0 gives the singular completed
        /// text and the remaining text joined by ", ". All-zero counts give an empty string.
        /// </summary>
        private static string GetStatsSummary(ITransferStats currentStats)
        {
            var summaryParts = new List<string>();

            if (currentStats.CompletedCount > 0)
            {
                // The count selects between a singular and a plural resource string, while the
                // remaining count has only one form.
                var completedString = currentStats.CompletedCount == 1
                    ? string.Format(Strings.clouddrive_desktop_tooltip_hover_singular_completed, currentStats.CompletedCount)
                    : string.Format(Strings.clouddrive_desktop_tooltip_hover_plural_completed, currentStats.CompletedCount);

                summaryParts.Add(completedString);
            }

            if (currentStats.RemainingCount > 0)
            {
                summaryParts.Add(string.Format(Strings.clouddrive_desktop_tooltip_hover_remaining, currentStats.RemainingCount));
            }

            if (currentStats.FailedCount > 0)
            {
                var errorsString = currentStats.FailedCount == 1
                    ? string.Format(Strings.clouddrive_desktop_tooltip_hover_singular_error, currentStats.FailedCount)
                    : string.Format(Strings.clouddrive_desktop_tooltip_hover_plural_errors, currentStats.FailedCount);

                summaryParts.Add(errorsString);
            }

            return string.Join(StatsSeparator, summaryParts);
        }
    }
}
