/*
 * Collects diagnostic events from two observable streams into a Cocoa array that bindings can
 * watch. Each stream is buffered into batches, moved to the main thread and wrapped as
 * ReceivedEvent rows. The rows are inserted at the front, so the newest batch appears first. Every
 * mutator brackets its change with will/did change notifications for the eventsArray key, and
 * disposal ends the subscriptions before it releases the array.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Foundation;
using ReactiveUI;

namespace Amazon.CloudDrive.Diagnostics
{
    public class DiagnosticViewModel : NSObject
    {
        /// <summary>
        /// Exposed under the eventsArray key; the exported selector names below follow the
        /// key-value coding collection pattern for that key, so observers see each insertion or
        /// removal.
        /// </summary>
        [Export("eventsArray")]
        public NSArray Events => _events;

        private readonly CompositeDisposable _scope;
        private NSMutableArray _events;
        
        public DiagnosticViewModel(IObservable<ICloudDriveEvent> provider, IObservable<ITransferEvent> transferProvider)
        {
            _events = new NSMutableArray();

            _scope = new CompositeDisposable();

            var pub = provider.Publish();
            var transferPub = transferProvider.Publish();
            
            // A batch is emitted when 10 events arrive or one second passes, whichever comes
            // first, so an idle second yields an empty batch that inserts nothing but still raises
            // change notifications. ObserveOn moves each batch to the main thread, where observers
            // of eventsArray update the interface.
            provider
                .Buffer(TimeSpan.FromSeconds(1), 10)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(e =>
                {
                    InsertEvents(e.Select(x => new ReceivedEvent(x)).ToArray(), 0); 
                }).WithScope(_scope);
            
            transferProvider
                .Buffer(TimeSpan.FromSeconds(1), 10)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(e =>
                {
                    InsertEvents(e.Select(x => new ReceivedEvent(x)).ToArray(), 0); 
                }).WithScope(_scope);
            
            pub.Connect().WithScope(_scope);
            transferPub.Connect().WithScope(_scope);
        }

        [Export("addObject:")]
        public void AddEvent(ReceivedEvent e)
        {
            WillChangeValue("eventsArray");
            _events.Add(e);
            DidChangeValue("eventsArray");
        }
        
        [Export("addObjects:")]
        public void AddEvents(ReceivedEvent[] e)
        {
            WillChangeValue("eventsArray");
            _events.AddObjects(e);
            DidChangeValue("eventsArray");
        }
        
        [Export("insertObject:inEventsArrayAtIndex:")]
        public void InsertEvent(ReceivedEvent e, nint index)
        {
            WillChangeValue("eventsArray");
            _events.Insert(e, index);
            DidChangeValue("eventsArray");
        }
        
        [Export("insertObjects:inEventsArrayAtIndex:")]
        public void InsertEvents(ReceivedEvent[] e, nint index)
        {
            WillChangeValue("eventsArray");
            // The index set covers index through index plus length minus one, so three events at
            // index 0 fill slots 0 to 2 and push the older rows down.
            _events.InsertObjects(e, NSIndexSet.FromNSRange(new NSRange(index, e.Length)));
            DidChangeValue("eventsArray");
        }

        [Export("removeObjectFromEventsArrayAtIndex:")]
        public void RemoveEvent(nint index)
        {
            WillChangeValue("eventsArray");
            _events.RemoveObject(index);
            DidChangeValue("eventsArray");
        }
        
        [Export("setEventsArray:")]
        public void SetEvents(NSMutableArray array)
        {
            WillChangeValue("eventsArray");
            _events = array;
            DidChangeValue("eventsArray");
        }

        protected override void Dispose(bool disposing)
        {
            // The subscriptions end first, so no batch can be inserted after the array has been
            // disposed and cleared.
            _scope.Dispose();
            _events?.Dispose();
            _events = null;
            
            base.Dispose(disposing);
        }
    }
}
