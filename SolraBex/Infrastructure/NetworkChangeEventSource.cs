/*
 * Merges the platform's network address and availability change events into one observable stream
 * of the raw event arguments, hooked up on construction and unhooked on disposal.
 */
using System;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Infrastructure
{
    public class NetworkChangeEventSource : INetworkChangeEventSource
    {
        /// <summary>
        /// Subscribers get no earlier events, only those raised after they subscribe.
        /// </summary>
        private readonly Subject<object> _networkChanged = new Subject<object>();

        public NetworkChangeEventSource()
        {
            NetworkChange.NetworkAddressChanged += OnAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChanged;
        }

        public IObservable<object> NetworkChanged => _networkChanged;

        private void OnAddressChanged(object sender, EventArgs e)
        {
            _networkChanged.OnNext(e);
        }

        private void OnAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _networkChanged.OnNext(e);
        }

        public void Dispose()
        {
            // The handlers are removed before the subject is disposed, so a late event cannot
            // reach a disposed subject.
            NetworkChange.NetworkAddressChanged -= OnAddressChanged;
            NetworkChange.NetworkAvailabilityChanged -= OnAvailabilityChanged;
            _networkChanged.Dispose();
        }
    }
}
