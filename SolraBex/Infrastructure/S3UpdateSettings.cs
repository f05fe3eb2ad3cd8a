namespace Amazon.CloudDrive.Infrastructure
{
	using System;
	using Newtonsoft.Json.Linq;
	using static Pivots;

	/// <summary>
	/// s3 update settings implementation
	/// </summary>
	public class S3UpdateSettings : IUpdateSettings
	{
		private readonly JObject _json;
		private readonly string _customerRegion;
		private readonly IAppSettings _appSettings;
		private const string DefaultKey = "Default";
		private const string UpdateExistsKey = "UpdateExists";
		private const string AutoUpdateAfterTimeInSecondsKey = "AutoUpdateAfterTimeInSeconds";
		private const string DialUpValueKey = "DialUpValue";
		private const string NotifyUpdateForSyncKey = "NotifyUpdateForSync";
		private const string StubUpdaterUrlKey = "CloudDriveMac";
		private string DefaultStubUpdaterUrl => $"{_appSettings.DownloadsUrl}/mac/DesktopInstallerApp.zip";

		private const int DialUpValueAllCustomersEligible = 100;

		private string _stubUpdaterUrl;
		private int _autoUpdateAfterTimeInSeconds;
		private bool _updateExists;
		private int _dialUpValue;
		private bool _notifyUpdateForSync;

		/// <summary>
		/// Initializes a new instance of the <see cref="S3UpdateSettings" /> class.
		/// </summary>
		/// <param name="json">The JSON.</param>
		/// <param name="customerRegion">The customer region.</param>
		/// <param name="appSettings"></param>
		public S3UpdateSettings(JObject json, string customerRegion, IAppSettings appSettings)
		{
			if (json == null)
			{
				throw new ArgumentNullException(nameof(json));
			}

			if (customerRegion == null)
			{
				throw new ArgumentNullException(nameof(customerRegion));
			}

			if (appSettings == null)
			{
				throw new ArgumentNullException(nameof(appSettings));
			}

			_json = json;
			_customerRegion = customerRegion;
			_appSettings = appSettings;

			// These fallbacks apply when the JSON is empty or has no "Default" or region section,
			// so every property has a value even if UpdateParameters changes nothing.
			_stubUpdaterUrl = DefaultStubUpdaterUrl;
			_autoUpdateAfterTimeInSeconds = _appSettings.DefaultAutoUpdateAfterTimeInSeconds;
			_updateExists = true;
			_dialUpValue = DialUpValueAllCustomersEligible;
			_notifyUpdateForSync = false;

			UpdateParameters();
		}

		/// <summary>
		/// Gets the stub updater URL.
		/// </summary>
		/// <value>
		/// The stub updater URL.
		/// </value>
		public string StubInstallerUrl => _stubUpdaterUrl;

		/// <summary>
		/// Gets the arguments.
		/// </summary>
		/// <value>
		/// The arguments.
		/// </value>
		public string Arguments => string.Empty;

		/// <summary>
		/// Gets the automatic update after time in seconds.
		/// </summary>
		/// <value>
		/// The automatic update after time in seconds.
		/// </value>
		public int AutoUpdateAfterTimeInSeconds => _autoUpdateAfterTimeInSeconds;

		/// <summary>
		/// Gets the dial up.
		/// </summary>
		/// <value>
		/// The dial up.
		/// </value>
		public int DialUpValue => _dialUpValue;

		/// <summary>
		/// Gets a value indicating whether [update exists].
		/// </summary>
		/// <value>
		///   <c>true</c> if [update exists]; otherwise, <c>false</c>.
		/// </value>
		public bool UpdateExists => _updateExists;

		/// <summary>
		/// Gets a value indicating whether we should notify for an update between our min udpate delta
		/// and our mandatory update delta.
		/// </summary>
		/// <value> True if the customer should be shown the update notification between delta's instead of being mandatory, false otherwise.</value>
		public bool NotifyUpdateForSync => _notifyUpdateForSync;

		/// <summary>
		/// Gets the source.
		/// </summary>
		/// <value>
		/// The source.
		/// </value>
		public Source Source => Source.S3;

		/// <summary>
		/// Updates the parameters.
		/// </summary>
		private void UpdateParameters()
		{
			// An empty object leaves the constructor fallbacks in place; a region section is never
			// consulted without at least one value.
			if (!_json.HasValues)
			{
				return;
			}

			JToken customerParameters = _json?[_customerRegion];
			JToken defaultParameters = _json?[DefaultKey];

			// Default values are read first so that the region section can override them key by
			// key; a key missing from Default resets to the built-in fallback, not to the previous
			// value.
			if (defaultParameters != null)
			{
				_stubUpdaterUrl = defaultParameters[StubUpdaterUrlKey]?.ToString() ?? DefaultStubUpdaterUrl;
				// ToObject throws if the JSON value cannot convert to int, so a malformed number
				// fails the constructor rather than falling back.
				_autoUpdateAfterTimeInSeconds = defaultParameters[AutoUpdateAfterTimeInSecondsKey]?.ToObject<int>() ?? _appSettings.DefaultAutoUpdateAfterTimeInSeconds;
				_updateExists = defaultParameters[UpdateExistsKey]?.ToObject<bool>() ?? true;
				_dialUpValue = defaultParameters[DialUpValueKey]?.ToObject<int>() ?? DialUpValueAllCustomersEligible;
				_notifyUpdateForSync = defaultParameters[NotifyUpdateForSyncKey]?.ToObject<bool>() ?? false;
			}

			// Region keys override only what they name. For example, Default with DialUpValue 100
			// and region with DialUpValue 20 gives 20, while the region's missing UpdateExists
			// keeps the Default value.
			if (customerParameters != null)
			{
				_stubUpdaterUrl = customerParameters[StubUpdaterUrlKey]?.ToString() ?? _stubUpdaterUrl;
				_autoUpdateAfterTimeInSeconds = customerParameters[AutoUpdateAfterTimeInSecondsKey]?.ToObject<int>() ?? _autoUpdateAfterTimeInSeconds;
				_updateExists = customerParameters[UpdateExistsKey]?.ToObject<bool>() ?? _updateExists;
				_dialUpValue = customerParameters[DialUpValueKey]?.ToObject<int>() ?? _dialUpValue;
				_notifyUpdateForSync = customerParameters[NotifyUpdateForSyncKey]?.ToObject<bool>() ?? _notifyUpdateForSync;
			}
		}
	}
}
