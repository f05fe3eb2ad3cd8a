/*
 * Turns an object's PropertyChanged event into an observable of its event arguments, attaching a
 * handler for each subscription and detaching it when that subscription is disposed.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class NotifyPropertyChangedExtensions
    {
        public static IObservable<PropertyChangedEventArgs> ObservableForAnyProperty(this INotifyPropertyChanged sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            // The sender argument is dropped; only the event arguments reach subscribers.
            return Observable.FromEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                action => (s, e) => action(e),
                handler => sender.PropertyChanged += handler,
                handler => sender.PropertyChanged -= handler);
        }
    }
}
