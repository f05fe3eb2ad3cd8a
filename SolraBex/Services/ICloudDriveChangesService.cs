namespace Amazon.CloudDrive.Services {
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Tracks changes to cloud nodes. Progress, results and stuck notifications are published
    /// through observables.
    /// </summary>
    public interface ICloudDriveChangesService {
        /// <summary>
        ///     Gets the latest changes.
        /// </summary>
        Task<bool> GetLatestChanges();

        /// <summary>
        ///     Gets a value indicating whether the changes are being retrieved.
        /// </summary>
        bool IsGettingChanges { get; }

        /// <summary>
        ///     Gets a value indicating if the changes service is monitoring changes via push notifications.
        /// </summary>
        bool PushEnabled { get; set; }

        /// <summary>
        ///     An observable that returns true when full synccycle is Completed
        /// </summary>
        IObservable<bool> Completed { get; }

        /// <summary>
        ///     An observable that returns the number of Nodes found so far during a fullsync cycle
        /// </summary>
        IObservable<long> ChangesFound { get; }

        /// <summary>
        ///     Returns list of nodes that have changes since the last fullsync
        /// </summary>
        IObservable<List<JObject>> NodesChanged { get; }

        /// <summary>
        ///     An observable that notifies observers when the changes service is stuck
        /// </summary>
        IObservable<bool> GetChangesStuck { get; }

        /// <summary>
        /// Forces a cold boot of change tracking.
        /// </summary>
        void ForceColdBoot();
    }
}
