namespace Amazon.CloudDrive.Infrastructure {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Defines the interface for Cold Boot status of the app.
    /// </summary>
    public interface IColdBootStatus : IDisposable, INotifyPropertyChanging, INotifyPropertyChanged {
        /// <summary>
        /// Gets progress percentage value of the cold boot.
        /// </summary>
        double ProgressValue { get; }

        /// <summary>
        /// Gets the current state of the cold boot.
        /// </summary>
        ColdBootState ColdBootState { get; }

        /// <summary>
        /// Start observing cold boot events for progress and state.
        /// </summary>
        void StartObservingColdBoot();
    }
}
