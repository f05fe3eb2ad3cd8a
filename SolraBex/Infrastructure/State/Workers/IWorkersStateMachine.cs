namespace Amazon.CloudDrive.Infrastructure.State.Workers {
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using Amazon.CloudDrive.Workers;
    using DynamicData.Binding;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Controls the lifetime of the workers and keeps track of their states.
    /// </summary>
    public interface IWorkersStateMachine : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable {
        /// <summary>
        /// Gets the states of the known workers.
        /// </summary>
        IObservableCollection<IWorkerState> WorkerStates { get; }

        /// <summary>
        /// Adds and starts the worker.
        /// </summary>
        Task<bool> AddAndStart<TWorker>() where TWorker : class, IWorker;

        /// <summary>
        /// Stops the worker.
        /// </summary>
        Task<bool> Stop<TWorker>() where TWorker : class, IWorker;

        /// <summary>
        /// Stops and starts the worker again, running the intermediate action in between.
        /// </summary>
        Task<bool> Restart<TWorker>([CanBeNull] Action intermediateAction = null) where TWorker : class, IWorker;

        /// <summary>
        /// Pauses the worker.
        /// </summary>
        Task<bool> Pause<TWorker>(PauseSource pauseSource) where TWorker : class, IPausableWorker;

        /// <summary>
        /// Resumes the worker.
        /// </summary>
        Task<bool> Resume<TWorker>([CanBeNull] PauseSource? pauseSourceFilter = null) where TWorker : class, IPausableWorker;

        /// <summary>
        /// Pauses the worker, runs the intermediate action and resumes the worker.
        /// </summary>
        Task<bool> Interrupt<TWorker>(PauseSource pauseSource, [CanBeNull] Action intermediateAction = null, Action<TWorker> preAction = null)
            where TWorker : class, IPausableWorker;

        /// <summary>
        /// Refreshes the worker.
        /// </summary>
        Task<bool> Refresh<TWorker>() where TWorker : class, IRefreshableWorker;

        /// <summary>
        /// Pauses all pausable workers.
        /// </summary>
        Task<bool> PauseAll(PauseSource source);

        /// <summary>
        /// Resumes all pausable workers.
        /// </summary>
        Task<bool> ResumeAll([CanBeNull] PauseSource? pauseSourceFilter = null);

        /// <summary>
        /// Stops all workers that match the predicate.
        /// </summary>
        Task<bool> StopAll([CanBeNull] Func<IWorker, bool> workersToStopPredicate = null);

        /// <summary>
        /// Refreshes all refreshable workers.
        /// </summary>
        Task<bool> RefreshAll();

        /// <summary>
        /// Gets the aggregated state of all workers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        AggregatedWorkerState GlobalState { get; }
    }
}
