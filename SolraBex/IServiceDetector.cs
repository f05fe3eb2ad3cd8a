/*
 * Reports service availability through IsAvailable, CheckAvailability and its own event stream.
 * AvailabilityMessage may be null. WaitUntilServiceIsAvailable is overloaded for integer
 * milliseconds, a TimeSpan, or no timeout.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    public interface IServiceDetector : IObservable<ServiceAvailabilityEventArgs>
    {
        bool IsAvailable { get; }

        [CanBeNull] KillMessageSettings AvailabilityMessage { get; }

        Task<bool> CheckAvailability();

        IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(int timeoutMilliseconds);

        IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(TimeSpan timeout);

        IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable();
    }

    /// <summary>
    /// Both delegates are covariant in T and marked as possibly returning null.
    /// </summary>
    [CanBeNull]
    public delegate T LateBound<out T>();

    [CanBeNull]
    public delegate T Mutable<out T>();
}
