/*
 * Attaches a handler to an event stream with Subscribe and detaches it with Unsubscribe.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Services.Events
{
    public interface IEventHandler<TEvent>
    {
        void Subscribe(IObservable<TEvent> provider);

        void Unsubscribe();
    }
}
