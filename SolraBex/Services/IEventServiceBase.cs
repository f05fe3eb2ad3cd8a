/*
 * An observable event stream that callers can also publish events into.
 */
using System;

namespace Amazon.CloudDrive.Services
{
    public interface IEventServiceBase<TEvent> : IObservable<TEvent>
    {
        void Publish(TEvent @event);
    }
}
