using System;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Streams changes of the machine's network addresses or availability; dispose to stop them.
    /// </summary>
    public interface INetworkChangeEventSource : IDisposable
    {
        IObservable<object> NetworkChanged { get; }
    }
}
