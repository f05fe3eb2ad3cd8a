namespace Amazon.CloudDrive.Infrastructure
{
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Threading;
	using System.Threading.Tasks;
	using Amazon.Auth.Map;
	using JetBrains.Annotations;
	using Newtonsoft.Json.Linq;
	using Serilog;
	using ILogger = Serilog.ILogger;
	using IAppInfo = global::Amazon.CloudDrive.IAppInfo;
	using ILocalization = global::Amazon.CloudDrive.ILocalization;
	using static Amazon.CloudDrive.Helpers.StringExtensions;

	/// <summary>
	/// <inheritdoc cref="IServiceDetector"/>
	/// </summary>
	public class ServiceDetector : ReactiveLiteObject, IServiceDetector, IObservable<ServiceAvailabilityEventArgs>
	{
		private string ServiceUnavailableUrl => $"{_appSettings.DownloadsUrl}/kill/service.unavailable";
		private bool _isAvailable;
		private KillMessageSettings _avaialabilityMessage;
		private readonly Subject<ServiceAvailabilityEventArgs> _serviceAvailabilitySubject;
		private readonly ILogger _logger;
		private readonly IAppInfo _appInfo;
		private readonly ILocalization _localization;
		private readonly HttpClient _httpClient;
		private readonly INetworkDetector _networkDetector;
		private readonly IAppSettings _appSettings;

		public static KillMessageSettings DefaultServiceUnavailableSettings =>
			new KillMessageSettings
			{
				Message = Resources.Strings.clouddrive_desktop_serviceunavailable_message,
				Information = Resources.Strings.clouddrive_desktop_serviceunavailable_info
			};

		public ServiceDetector(ILogger logger, IAppInfo appInfo, ILocalization localization, HttpClient httpClient, INetworkDetector networkDetector, IAppSettings appSettings)
		{
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}

			if (appInfo == null)
			{
				throw new ArgumentNullException(nameof(appInfo));
			}

			if (localization == null)
			{
				throw new ArgumentNullException(nameof(localization));
			}

			if (httpClient == null)
			{
				throw new ArgumentNullException(nameof(httpClient));
			}

			if (networkDetector == null)
			{
				throw new ArgumentNullException(nameof(networkDetector));
			}

			if (appSettings == null)
			{
				throw new ArgumentNullException(nameof(appSettings));
			}

			_logger = logger;
			_appInfo = appInfo;
			_localization = localization;
			_httpClient = httpClient;
			_networkDetector = networkDetector;
			_appSettings = appSettings;
			_isAvailable = false;
			_serviceAvailabilitySubject = new Subject<ServiceAvailabilityEventArgs>();
		}

		/// <summary>
		/// Determines whether customer falls under Kill Settings's percentage dial-up
		/// </summary>
		/// <param name="settings">Kill settings with metadata percentage dial-up</param>
		/// <returns>True if JSON dial-up value is not greater than Customer's dial-up value</returns>
		public bool IsServiceAvailableForCustomer([NotNull]KillSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			string serialId = _appInfo.DeviceSerialId;
			uint dialUpValue = serialId.ToDialupValue();
			// The device serial maps to a fixed dial-up value, so the outcome stays the same for
			// one device. For example, with settings DialUpValue 30, devices whose value is below
			// 30 are cut off.
			var isKilled = dialUpValue < settings.DialUpValue;
			if (isKilled)
			{
				App.AddHealthMetric(HealthMetrics.CloudDriveService.Unavailable);
			}

			return !isKilled;
		}

		/// <summary>
		/// Processes the kill settings.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <returns></returns>
		public async Task ProcessKillSettings([NotNull]HttpResponseMessage response)
		{
			if (response == null)
			{
				throw new ArgumentNullException(nameof(response));
			}

			// Its a 404 or a 403, no need to wait and download its content
			// 404 file does not existing.
			// 403 bucket requiring authentication, bucket policy not set properly
			if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound)
			{
				// Null means configuration is wrong or no config data exist, return service available by default
				_avaialabilityMessage = null;
				IsAvailable = true;
				return;
			}

			var configDataJson = new JObject();

			if (response.Content != null)
			{
				// Unreadable content becomes an empty object, and KillSettings then takes it as
				// having no kill data.
				configDataJson = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false) ?? new JObject();
			}

			var killSettings = new KillSettings(configDataJson, _localization.CustomerRegion);
			if (this.IsServiceAvailableForCustomer(killSettings))
			{
				_avaialabilityMessage = null;
				IsAvailable = true;
			}
			else
			{
				// The message is set before IsAvailable because the setter publishes it with the
				// event.
				_avaialabilityMessage = killSettings.GetRegionalKillMessageSettings(DefaultServiceUnavailableSettings);
				IsAvailable = false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ServiceDetector"/> is available.
		/// </summary>
		/// <value>
		///   <c>true</c> if available; otherwise, <c>false</c>.
		/// </value>
		public bool IsAvailable
		{
			get
			{
				return _isAvailable;
			}

			private set
			{
				_logger.Information("ServiceAvailable={IsAvailable}", value);
				// The subject fires on every set, even when the value is unchanged, so waiting
				// callers always receive a result.
				this.RaiseAndSetIfChanged(ref _isAvailable, value);
				_serviceAvailabilitySubject.OnNext(new ServiceAvailabilityEventArgs(value, _avaialabilityMessage));
			}
		}

		/// <summary>
		/// Gets the availability message.
		/// </summary>
		/// <value>
		/// The availability message.
		/// </value>
		[CanBeNull]
		public KillMessageSettings AvailabilityMessage => _avaialabilityMessage;

		/// <summary>
		/// Checks the availability.
		/// </summary>
		/// <returns></returns>
		public async Task<bool> CheckAvailability()
		{
			if (!await _networkDetector.CheckAvailabilityAsync(force: false).ConfigureAwait(false))
			{
				_logger.Information("Network unavailable. Can't check for service unavailable file");
				return false;
			}

			// Subscribe to service availability subject to get the results.
			var tcs = new TaskCompletionSource<bool>();
			// The subscription is made before the check starts, so a fast result cannot be missed.
			using (_serviceAvailabilitySubject.Subscribe(arg => { tcs.TrySetResult(arg.IsAvailable); }))
			{
#pragma warning disable 4014
				// kick off thread to check for service unavailability; a check that ends without a
				// result (a timeout) gives the availability as it stands
				Task.Run(() => InnerCheckAvailabilityAsync()).ContinueWith(t => tcs.TrySetResult(IsAvailable));
#pragma warning restore 4014

				// Waiting for the check to report its result
				return await tcs.Task.ConfigureAwait(false);
			}
		}

		private async Task InnerCheckAvailabilityAsync()
		{
			try
			{
				HttpResponseMessage response = await _httpClient.GetAsync(ServiceUnavailableUrl).ConfigureAwait(false);
				await this.ProcessKillSettings(response).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				// Timeout occurred. do nothing
			}
			catch (WebException)
			{
				IsAvailable = false;
			}
			catch (Exception exception)
			{
				IsAvailable = false;
				_logger.Error(exception, "Unknown service check failure");
			}
		}

		/// <summary>
		/// <inheritdoc cref="IServiceDetector.WaitUntilServiceIsAvailable(int)" />
		/// </summary>
		/// <returns>An observable which provides the ServiceAvailableEventArgs to signal the operation is successful</returns>
		public IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(int timeoutMilliseconds)
		{
			if (timeoutMilliseconds != Timeout.Infinite)
			{
				// Timeout.Infinite means waiting with no time limit.
				return this.WaitUntilServiceIsAvailable(TimeSpan.FromMilliseconds(timeoutMilliseconds)) ?? throw new InvalidOperationException("Unexpected null from method StatusListener.WaitUntilServiceIsAvailable");
			}

			return this.WaitUntilServiceIsAvailable() ?? throw new InvalidOperationException("Unexpected null from method StatusListener.WaitUntilServiceIsAvailable");
		}

		/// <summary>
		/// <inheritdoc cref="IServiceDetector.WaitUntilServiceIsAvailable(TimeSpan)" />
		/// </summary>
		/// <param name="timeout">Indicates for how long to wait before timing out</param>
		/// <returns>An observable which signals if the operation is successful (SUCCESS) or times out (TIMEOUT)</returns>
		public IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(TimeSpan timeout)
		{
			if (Timeout.InfiniteTimeSpan != timeout)
			{
				// On timeout, the current availability is emitted instead of an error.
				return Observable.Timeout(this.WaitUntilServiceIsAvailable(), timeout, Observable.Return(new ServiceAvailabilityEventArgs(this.IsAvailable))) ?? throw new InvalidOperationException("Unexpected null from Observable.Timeout");
			}

			return this.WaitUntilServiceIsAvailable() ?? throw new InvalidOperationException("Unexpected null from method StatusListener.WaitUntilServiceIsAvailable");
		}

		/// <summary>
		/// <inheritdoc cref="IServiceDetector.WaitUntilServiceIsAvailable()" />
		/// </summary>
		public IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable()
		{
			if (this.IsAvailable)
			{
				_logger.Debug("Service is already available, no need to wait");
				return Observable.Return(new ServiceAvailabilityEventArgs(this.IsAvailable)) ?? throw new InvalidOperationException("Unexpected null from Observable.Return");
			}

			// Completes on the first event that reports the service as available.
			return _serviceAvailabilitySubject.Where(x => x.IsAvailable).FirstAsync() ?? throw new InvalidOperationException("Unexpected null from Observable.Return");
		}

		/// <summary>
		/// IObservable.Subscribe implementation
		/// Our only use case for this is unit tests, IServiceStatus implementations manages subscriptions
		/// </summary>
		/// <param name="observer">The observer</param>
		/// <returns>ServiceAvailabilityEventArgs</returns>
		public IDisposable Subscribe(IObserver<ServiceAvailabilityEventArgs> observer)
		{
			if (observer == null)
			{
				throw new ArgumentNullException(nameof(observer));
			}

			return _serviceAvailabilitySubject.Subscribe(observer) ?? throw new InvalidOperationException();
		}
	}
}
