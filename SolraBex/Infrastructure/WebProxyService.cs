namespace Amazon.CloudDrive.Infrastructure
{
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using Amazon.CloudDrive.Services;
	using Amazon.CloudDrive.Services.Events;
	using Amazon.CloudDrive.Services.Events.Models;

	/// <summary>
	/// Service used to register ourselves to receive web proxy settings changes and access to custom web proxy settings
	/// </summary>
	public class WebProxyService : IWebProxyService, IDisposable
	{
		private readonly Mutable<ICustomerSettings> _getCustomerSettings;
		private readonly Subject<IWebProxyService> _webProxySettingsChanged = new Subject<IWebProxyService>();
		private readonly IDisposable _subscription;
		private IDisposable _settingsSubscription;
		private const string ProxyUriScheme = "http";
		private readonly IAppSettings _appSettings;
		private ICustomerSettings _customerSettings;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebProxyService"/> class.
		/// </summary>
		/// <param name="customerSettings">The customer settings.</param>
		/// <param name="events">The events.</param>
		/// <param name="appSettings">The app settings (reachability check host).</param>
		public WebProxyService(Mutable<ICustomerSettings> customerSettings, IObservable<ICloudDriveEvent> events, IAppSettings appSettings)
		{
			if (customerSettings == null)
			{
				throw new ArgumentNullException(nameof(customerSettings));
			}

			if (events == null)
			{
				throw new ArgumentNullException(nameof(events));
			}

			if (appSettings == null)
			{
				throw new ArgumentNullException(nameof(appSettings));
			}

			_getCustomerSettings = customerSettings;
			_appSettings = appSettings;
			// Customer settings are loaded only once the CustomerSettingsAvailableEvent arrives;
			// until then GetWebProxy returns the system proxy.
			_subscription = events.OfType<CustomerSettingsAvailableEvent>()
				.Subscribe(e =>
				{
					InitializeCustomerSettings();
				});
		}

		/// <summary>
		/// Configures the proxy for the provided <see cref="HttpClientHandler" />.
		/// </summary>
		/// <param name="handler">The handler.</param>
		/// <exception cref="ArgumentNullException">handler</exception>
		public void ConfigureProxy(HttpClientHandler handler)
		{
			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}

			if (!handler.SupportsProxy)
			{
				// Exit if the HttpClientHandler doesn't support a proxy server.
				return;
			}

			App.Logger.Debug("Configuring Proxy for handler");
			var webProxy = this.GetWebProxy();
			handler.Proxy = webProxy;
			// A null proxy means no proxy, so UseProxy must follow it; otherwise the handler would
			// fall back to its own default proxy.
			handler.UseProxy = webProxy != null;
		}

		private void UpdateWebProxy(ICustomerSettings customerSettings)
		{
			App.Logger.Information($"ProxyType changed to {customerSettings.ProxySettingsType}");
			// Subscribers reconfigure their handlers on this signal, then a forced reachability
			// check tests the network under the new proxy.
			_webProxySettingsChanged.OnNext(this);
			App.EventService.Publish(new ForceNetworkCheckEvent(new Uri($"{_appSettings.DownloadsUrl}/is_the_internet_accessible")));
		}

		private void InitializeCustomerSettings()
		{
			// Later availability events are ignored so that only one settings subscription is ever
			// created.
			if (_customerSettings != null)
			{
				return;
			}

			_customerSettings = AutofacExtensions.TryInvoke<ICustomerSettings>(_getCustomerSettings);
			_settingsSubscription = _customerSettings.Changed.Subscribe(UpdateWebProxy);
			// Applied once immediately because Changed reports only later changes.
			UpdateWebProxy(_customerSettings);
		}

		private IWebProxy GetWebProxy()
		{
			if (_customerSettings == null)
			{
				// We don't know if the customer has configured a proxy, so we'll use the system default proxy.
				return WebRequest.GetSystemWebProxy();
			}

			if (_customerSettings.ProxySettingsType == ProxySettingsType.NoProxy)
			{
				// If we are forcing no proxy, then return no proxy at all
				return null;
			}

			if (_customerSettings.ProxySettingsType == ProxySettingsType.AutoDetect)
			{
				// If we are using auto detection, return the system default proxy
				return WebRequest.GetSystemWebProxy();
			}

			// A manual setting without both server and port falls back to the system proxy instead
			// of building an invalid URI.
			if (string.IsNullOrEmpty(_customerSettings.ProxyServer) || !_customerSettings.ProxyPort.HasValue)
			{
				// If the proxy server is not set, use the system default proxy
				return WebRequest.GetSystemWebProxy();
			}

			var uriBuilder = new UriBuilder(ProxyUriScheme, _customerSettings.ProxyServer, _customerSettings.ProxyPort.Value);
			// Local addresses also go through the proxy, because BypassOnLocal is false.
			return new WebProxy(uriBuilder.Uri, BypassOnLocal: false);
		}

		/// <summary>
		/// Gets the observable indicating that proxy settings changed.
		/// </summary>
		public IObservable<IWebProxyService> Changed => _webProxySettingsChanged;

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			_subscription?.Dispose();
			_settingsSubscription?.Dispose();
		}
	}
}
