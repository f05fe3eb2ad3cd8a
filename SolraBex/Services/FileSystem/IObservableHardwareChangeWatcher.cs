/*
 * Reports device arrival and removal as two observable streams of
 * ObservableHardwareChangeWatcherArgs. The factory's CreateWatcher is marked CanBeNull, so callers
 * must check the result for null before subscribing.
 */
using System;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IObservableHardwareChangeWatcher : IDisposable
    {
        IObservable<ObservableHardwareChangeWatcherArgs> DeviceArrival { get; }
        IObservable<ObservableHardwareChangeWatcherArgs> DeviceRemoval { get; }
    }


    public interface IObservableHardwareChangeWatcherFactory
    {
        [CanBeNull] IObservableHardwareChangeWatcher CreateWatcher();
    }
}
