/*
 * Base for home-tab fun-fact stats, each a list of count-and-name values for one aggregation
 * category. GenerateStats replaces the list with whatever the subclass's InnerGenerateStats
 * returns and resets a cursor. GetCurrentStat reads that cursor, and the Move methods step it
 * around the list as a ring. A try-lock stops two generations from running at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Stats.Aggregation
{
    public abstract class AggregationStatBase : IAggregationStat
    {
        public abstract AggregationCategory Category { get; }

        public abstract CloudDriveLink WebLinkFilter([AllowNull] string query);

        public AggregationStatBase(ICloudDriveService cloudDriveService)
        {
            if (cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }

            _cloudDriveService = cloudDriveService;
            Stats = new List<AggregationStatValue>();
        }

        /// <summary>
        /// A stat whose list is empty counts as having nothing to show.
        /// </summary>
        public bool IsValid => Stats.Count > 0;

        public IList<AggregationStatValue> Stats { get; private set; }

        public async Task GenerateStats()
        {
            // If a generation is already running, this call returns at once without waiting for it
            // or repeating it.
            if (!Interlock.TryLock(ref _statsLock))
            {
                return;
            }

            try
            {
                var stats = await InnerGenerateStats().ConfigureAwait(false);
                // The list is replaced whole and the cursor reset to 0, so the index always starts
                // inside the new list.
                Stats = stats;
                _currentIndex = 0;
            }
            finally
            {
                Interlock.Unlock(ref _statsLock);
            }
        }

        public AggregationStatValue GetCurrentStat()
        {
            if (!IsValid)
            {
                // An empty list yields a default value: count 0 and a null name.
                return new AggregationStatValue();
            }

            return Stats[_currentIndex];
        }

        public void MoveToNextStat()
        {
            // Wraps forward: with 3 stats, index 2 moves to 0.
            _currentIndex = _currentIndex == Stats.Count - 1 ? 0 : _currentIndex + 1;
        }

        public void MoveToPreviousStat()
        {
            // Wraps backward: with 3 stats, index 0 moves to 2. On an empty list the index becomes
            // -1, which GetCurrentStat never reads because IsValid is false.
            _currentIndex = _currentIndex == 0 ? Stats.Count - 1 : _currentIndex - 1;
        }

        [ItemCanBeNull]
        protected abstract Task<List<AggregationStatValue>> InnerGenerateStats();

        private int _currentIndex;
        private long _statsLock;
        protected ICloudDriveService _cloudDriveService;
    }

    /// <summary>
    /// One displayed fact, a count and its label; the SQLite attributes map it to the statCount and
    /// statName columns.
    /// </summary>
    public struct AggregationStatValue
    {
        [SQLite.Column("statCount")]
        public int Count { get; set; }

        [SQLite.Column("statName")]
        [CanBeNull]
        public string Name { get; set; }

        public AggregationStatValue(int count, [CanBeNull] string name)
        {
            Count = count;
            Name = name;
        }
    }
}
