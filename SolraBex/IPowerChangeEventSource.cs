/*
 * Publishes sleep, resume and sign-out notifications as observables of object, and is disposable.
 */
using System;

namespace Amazon.CloudDrive
{
    public interface IPowerChangeEventSource : IDisposable
    {
        IObservable<object> Sleeping { get; }
        IObservable<object> Resuming { get; }
        IObservable<object> SigningOut { get; }
    }
}
