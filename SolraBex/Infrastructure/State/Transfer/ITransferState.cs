namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using System;
    using System.ComponentModel;
    using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Represents the base transfer state for containing aggregated stats
    /// </summary>
    public interface ITransferState : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable {
        /// <summary>
        /// Gets the aggregated transfer statistics.
        /// </summary>
        ITransferStats Stats { get; }

        /// <summary>
        /// Gets the aggregated transfer state based on the state of the current statistics.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        AggregatedTransferState State { get; }

        /// <summary>
        /// Gets the percentage of the backup/file upload completed by bytes.
        /// </summary>
        int PercentageCompleted { get; }

        /// <summary>
        /// Gets a user facing stats summary.
        /// </summary>
        string StatsSummary { get; }

        /// <summary>
        /// Evaluates overall state of the transfer based on the available 'count' values.
        /// </summary>
        void EvaluateState();
    }
}
