/*
 * View model for the home tab's fun-fact panel. It picks one aggregation stat per day and exposes
 * that stat's current value, with commands to step through it. GetStatOfTheDay uses the Time stat
 * for accounts that lack Prime benefit or recognition; otherwise it tries stats in a day-seeded
 * order until one has values. A timer advances the shown value until the user first navigates by
 * hand. GetStatOfTheDay and Move share one try-lock, so they never overlap, and a call that fails
 * to take the lock is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using JetBrains.Annotations;
using NullGuard;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Infrastructure.Stats.Aggregation
{
    public sealed class RandomAggregationStatProvider : ReactiveLiteObject
    {
        public RandomAggregationStatProvider([AllowNull] TickTockTimer timer, [AllowNull] IAppSettings appSettings,
            [AllowNull] IAccountInfo accountInfo, [AllowNull] LaunchCloudDriveLinkCommand launchLinkCommand,
            [AllowNull] IEnumerable<IAggregationStat> stats)
        {
            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (accountInfo == null)
            {
                throw new ArgumentNullException(nameof(accountInfo));
            }

            if (launchLinkCommand == null)
            {
                throw new ArgumentNullException(nameof(launchLinkCommand));
            }

            if (stats == null)
            {
                throw new ArgumentNullException(nameof(stats));
            }

            _availableStats = new Dictionary<AggregationCategory, IAggregationStat>();
            _invalidStatsList = new List<IAggregationStat>();
            // Starts true so the panel shows as loading until the first GetStatOfTheDay finishes.
            _isRefreshing = true;
            _appSettings = appSettings;
            _timer = timer;
            _accountInfo = accountInfo;

            foreach (var stat in stats)
            {
                // Keyed by category: if two stats share a category, the later one in the sequence
                // replaces the earlier one.
                _availableStats[stat.Category] = stat;
            }

            // The command parameter must be a NavOrigin; the cast throws for any other object.
            MoveNextCommand = new DelegateCommand(origin => Move(NavDirection.Forward, (NavOrigin) origin));
            MovePreviousCommand = new DelegateCommand(origin => Move(NavDirection.Backward, (NavOrigin) origin));
            // The parameter is the query string handed to the chosen stat's link builder.
            // AggregationStat is read at execution time, so it must be set by then.
            OpenWebWithStatsFilter =
                new DelegateCommand(o => launchLinkCommand.OpenHomeTabLink(AggregationStat.WebLinkFilter((string) o),
                    _category.ToString(), Pivots.HomeTabEvent.FunFact));

            // The cycle period comes from settings through a function. Each tick moves forward as
            // AutoCycle, which neither stops the timer nor records a click metric.
            _statsCycleSubscription = _timer.TickEvery(() =>
                TimeSpan.FromSeconds(_appSettings.HomeTabAggregationStatCycleTimeInSeconds),
                _ => MoveNextCommand.Execute(NavOrigin.AutoCycle),
                e => App.Logger.Error(e, "Failed to refresh aggregation stats"));
        }

        [CanBeNull]
        public IAggregationStat AggregationStat { get; private set; }

        public ICommand OpenWebWithStatsFilter { get; }

        public AggregationCategory Category
        {
            get => _category;
            private set => this.RaiseAndSetIfChanged(ref _category, value);
        }

        public AggregationStatValue CurrentStatValue
        {
            get => _currentStatValue;
            private set => this.RaiseAndSetIfChanged(ref _currentStatValue, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => this.RaiseAndSetIfChanged(ref _isRefreshing, value);
        }

        public ICommand MoveNextCommand { get; }

        public ICommand MovePreviousCommand { get; }

        public async Task GetStatOfTheDay()
        {
            if (!Interlock.TryLock(ref _statsLock))
            {
                return;
            }

            try
            {
                IsRefreshing = true;

                // Unless both Prime benefit and recognition are enabled, only the Time stat is
                // used, and this lookup throws if no Time stat was supplied.
                if ((!_accountInfo.HasPrimeBenefit || !_accountInfo.RecognitionEnabled))
                {
                    AggregationStat = _availableStats[AggregationCategory.Time];
                    await AggregationStat.GenerateStats().ConfigureAwait(false);
                    CurrentStatValue = AggregationStat.GetCurrentStat();
                    Category = AggregationStat.Category;
                    // The return still runs the finally block, which releases the lock and clears
                    // IsRefreshing.
                    return;
                }

                await ChooseRandomStat().ConfigureAwait(false);
            }
            finally
            {
                // The rejected list only matters within one selection pass, so it is emptied for
                // the next refresh.
                _invalidStatsList.Clear();
                Interlock.Unlock(ref _statsLock);
                IsRefreshing = false;
            }
        }

        private async Task ChooseRandomStat()
        {
            // Support deterministic pseudo-randomization using the seed of this day's date
            // to provide consistency between app instances. Idea is an instance can be terminated,
            // restarted, and will have the same stat without needing to waste api requests.
            var rand = new Random(DateTimeOffset.Now.Date.Day);
            // At least one stat must be supplied, because the modulo below needs a nonzero count.
            // The index-to-stat mapping follows the dictionary's enumeration order.
            var availableStatsList = _availableStats.Values.ToList();

            // The first pick needs no random draw: with 3 stats on day 14 of a month, 14 % 3 = 2.
            // Day numbers run from 1 to 31, so the seed and the sequence repeat every month.
            var randomIndex = DateTimeOffset.Now.Date.Day % availableStatsList.Count;
            do
            {
                var currentStat = availableStatsList[randomIndex];
                if (_invalidStatsList.Contains(currentStat))
                {
                    // A stat that was already rejected is skipped by drawing again; draws can
                    // repeat, so this may take several tries.
                    randomIndex = rand.Next(availableStatsList.Count);
                    continue;
                }

                // Each candidate costs one generation call before its validity is known.
                await currentStat.GenerateStats().ConfigureAwait(false);

                // Only set the current stat if it has potential content to display,
                // otherwise look for another.
                if (currentStat.IsValid)
                {
                    AggregationStat = currentStat;
                    Category = currentStat.Category;
                    CurrentStatValue = AggregationStat.GetCurrentStat();
                    break;
                }

                // Rejected stats count toward the exit test. Once every stat has failed, the loop
                // ends and the earlier AggregationStat stays in place.
                _invalidStatsList.Add(currentStat);
                randomIndex = rand.Next(availableStatsList.Count);
            }
            while (_invalidStatsList.Count < availableStatsList.Count);
        }

        private void Move(NavDirection direction, NavOrigin origin)
        {
            if (!Interlock.TryLock(ref _statsLock))
            {
                return;
            }

            try
            {
                // No stat has been chosen yet, so there is nothing to navigate.
                if (AggregationStat == null)
                {
                    return;
                }

                // User navigation permanently stops automatic cycling, because the subscription
                // is readonly and never recreated.
                if (origin != NavOrigin.AutoCycle)
                {
                    _statsCycleSubscription?.Dispose();
                }

                switch (direction)
                {
                    case NavDirection.Forward:
                        AggregationStat.MoveToNextStat();
                        if (origin != NavOrigin.AutoCycle)
                        {
                            // The metric label is the origin's name followed by Forward.
                            App.AddBusinessMetric(BusinessMetrics.HomeTabClick, 1, $"{origin}Forward", FunFactPageName);
                        }
                        break;
                    case NavDirection.Backward:
                        if (origin != NavOrigin.AutoCycle)
                        {
                            App.AddBusinessMetric(BusinessMetrics.HomeTabClick, 1, $"{origin}Backward", FunFactPageName);
                        }
                        AggregationStat.MoveToPreviousStat();
                        break;
                }

                // Read again after either move so bindings get the new value; RaiseAndSetIfChanged
                // only notifies when the value differs.
                CurrentStatValue = AggregationStat.GetCurrentStat();
            }
            finally
            {
                Interlock.Unlock(ref _statsLock);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops auto-cycling; user navigation may already have disposed the subscription.
                _statsCycleSubscription?.Dispose();
            }

            base.Dispose(disposing);
        }

        private const string FunFactPageName = "FunFact";

        private readonly Dictionary<AggregationCategory, IAggregationStat> _availableStats;
        private readonly List<IAggregationStat> _invalidStatsList;

        private readonly TickTockTimer _timer;

        private readonly IAppSettings _appSettings;

        private readonly IAccountInfo _accountInfo;

        private readonly IDisposable _statsCycleSubscription;

        private AggregationCategory _category;
        private AggregationStatValue _currentStatValue;
        private bool _isRefreshing;
        /// <summary>
        /// One lock word for both refresh and navigation, so a timer tick during a refresh is
        /// skipped rather than queued.
        /// </summary>
        private long _statsLock;
    }
}
