namespace Amazon.CloudDrive.Infrastructure.State.Workers {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Amazon.CloudDrive.Workers;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Represents the state of a single worker.
    /// </summary>
    public interface IWorkerState : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable {
        /// <summary>
        /// Gets the worker this state belongs to.
        /// </summary>
        [JsonIgnore]
        IWorker Worker { get; }

        /// <summary>
        /// Gets the name of the worker.
        /// </summary>
        [CanBeNull]
        string WorkerName { get; }

        /// <summary>
        /// Gets the current state of the worker.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        AggregatedWorkerState State { get; }

        /// <summary>
        /// Gets the previous state of the worker.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        AggregatedWorkerState PreviousState { get; }

        /// <summary>
        /// Gets the times at which crashes of the worker were reported.
        /// </summary>
        LinkedList<DateTimeOffset> CrashReportingTimes { get; }

        /// <summary>
        /// Reports a crash of the worker.
        /// </summary>
        void ReportCrash(Exception unhandledException, DateTimeOffset crashTime, DateTimeOffset crashExpirationTime);

        /// <summary>
        /// Updates the state of the worker.
        /// </summary>
        void Refresh(AggregatedWorkerState newState);
    }
}
