namespace Amazon.CloudDrive.Infrastructure.Stats.Aggregation {
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Services.CloudDrive.Model;

    /// <summary>
    /// Holds the values for one aggregation category and a current index into Stats. MoveToNextStat
    /// and MoveToPreviousStat keep that index in range.
    /// </summary>
    public interface IAggregationStat {
        /// <summary>
        /// GetCurrentStat reads from this list at the current index. An empty list has no valid
        /// current entry, so check IsValid first.
        /// </summary>
        IList<AggregationStatValue> Stats { get; }

        /// <summary>
        /// Gets the aggregation category.
        /// </summary>
        AggregationCategory Category { get; }

        /// <summary>
        /// Gets whether the stat and category is valid and data has been retrieved.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Get the CloudDriveLink that represents the web site landing page for the given query.
        /// </summary>
        /// <remarks>
        /// This allows us to control the actual Url and change it in one place versus the closure in creates.
        /// </remarks>
        CloudDriveLink WebLinkFilter(string query);

        /// <summary>
        /// Invoke the api and generate the stats for this category.
        /// </summary>
        Task GenerateStats();

        /// <summary>
        /// Return the current index stat
        /// </summary>
        AggregationStatValue GetCurrentStat();

        /// <summary>
        /// Move to the next stat, keeping the index in range.
        /// </summary>
        void MoveToNextStat();

        /// <summary>
        /// Move to the prevous stat, keeping the index in range.
        /// </summary>
        void MoveToPreviousStat();
    }
}
