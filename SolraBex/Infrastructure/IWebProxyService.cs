/*
 * Sets up proxying on an HttpClientHandler; Changed emits the service itself.
 */
namespace Amazon.CloudDrive.Infrastructure {
    using System;
    using System.Net.Http;

    public interface IWebProxyService {
        IObservable<IWebProxyService> Changed { get; }

        void ConfigureProxy(HttpClientHandler handler);
    }
}
