/*
 * Handles the preferences window's apply and close actions by checking the proxy fields, copying
 * the view model's values into customer settings, and recording usage metrics whenever a value
 * changes. ExecuteAsync validates first, then runs five save steps together, each writing its own
 * group of settings from the same view model. The Saving flag on the view model is raised before
 * those steps start and cleared once all of them finish. The auto-start step talks to the
 * operating system, can show a modal prompt, and writes the real outcome back to the view model.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.PreferencesWindow;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class PreferencesActionIntentHandler : AsyncIntentEventHandler<PreferencesActionIntent>
    {
        /// <summary>
        /// Store that every save step writes into; each step compares the old value held here with
        /// the view model before overwriting it.
        /// </summary>
        private readonly ICustomerSettings _customerSettings;
        private readonly IPreferencesWindowService _preferencesWindowService;
        private readonly IAppStartup _appStartup;
        private readonly IManualUploadService _manualUploadService;
        private readonly ILogger _logger;

        /// <summary>
        /// Labels attached to on/off business metrics for toggled settings.
        /// </summary>
        private const string Enabled = "On";
        private const string Disabled = "Off";

        public PreferencesActionIntentHandler([NotNull] ICustomerSettings customerSettings,
            [NotNull] IPreferencesWindowService preferencesWindowService, [NotNull] IAppStartup appStartup,
            [NotNull] IManualUploadService manualUploadService, [NotNull] ILogger logger)
        {
            // Each dependency is checked at construction, so a missing service fails here rather
            // than later during a save.
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings), @"[NullGuard] customerSettings is null.");

            if (preferencesWindowService == null)
                throw new ArgumentNullException(nameof(preferencesWindowService),
                    @"[NullGuard] preferencesWindowService is null.");

            if (appStartup == null)
                throw new ArgumentNullException(nameof(appStartup), @"[NullGuard] appStartup is null.");

            if (manualUploadService == null)
                throw new ArgumentNullException(nameof(manualUploadService),
                    @"[NullGuard] manualUploadService is null.");

            if (logger == null)
                throw new ArgumentNullException(nameof(logger), @"[NullGuard] logger is null.");

            _customerSettings = customerSettings;
            _preferencesWindowService = preferencesWindowService;
            _appStartup = appStartup;
            _manualUploadService = manualUploadService;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(PreferencesActionIntent value)
        {
            var viewModel = value.PreferencesViewModel;
            var closeAction = value.CloseAction;

            // Apply and Close are flags, so one intent can carry both; with both set the settings
            // are saved first and the window is then closed.
            if (closeAction.HasFlag(CloseAction.Apply))
            {
                // When validation fails, nothing is written and IsDirty stays as it was, so the
                // user can correct the proxy fields.
                if (await ValidatePreferences(viewModel).ConfigureAwait(false))
                {
                    // IsDirty is cleared before the saves run, not after them.
                    viewModel.IsDirty = false;
                    viewModel.Saving = true;

                    // The five save steps run concurrently, and ContinueWith clears Saving whether
                    // they succeed or fault. The awaited task is the continuation, so an exception
                    // from a save step does not surface at this await.
                    await
                        Task.WhenAll(SaveAccountSettings(viewModel), SaveBandwidthSettings(viewModel),
                                SaveSyncSettings(viewModel),
                                SaveProxySettings(viewModel), SaveBackupSettings(viewModel))
                            .ContinueWith(a => viewModel.Saving = false)
                            .ConfigureAwait(false);
                }
            }

            // Close is checked separately from Apply, so the window closes even when validation
            // rejected the values.
            if (closeAction.HasFlag(CloseAction.Close))
            {
                _preferencesWindowService.Close();
            }
        }

        private async Task SaveAccountSettings(PreferencesViewModel viewModel)
        {
            _customerSettings.ShowNotifications = viewModel.NotificationsEnabled;

            // Each metric here is recorded only when the setting actually changes, so the
            // comparison has to come before the assignment that follows it.
            if (_customerSettings.EnableNotificationBadging != viewModel.EnableNotificationBadging)
            {
                App.AddBusinessMetric(BusinessMetrics.EnableNotificationBadging, 1,
                    viewModel.EnableNotificationBadging ? Enabled : Disabled);
            }

            _customerSettings.EnableNotificationBadging = viewModel.EnableNotificationBadging;

            if (_customerSettings.ExcludeHiddenFilesAndFolders != viewModel.ExcludeHiddenFiles)
            {
                App.AddBusinessMetric(BusinessMetrics.ExcludeHiddenFiles, 1,
                    viewModel.ExcludeHiddenFiles ? Enabled : Disabled);
            }

            _customerSettings.ExcludeHiddenFilesAndFolders = viewModel.ExcludeHiddenFiles;

            // The current state is read from the operating system rather than from stored
            // settings, so it reflects what is actually registered.
            var isAutoStartEnabled = _appStartup.GetApplicationStartupStatus();
            if (isAutoStartEnabled != viewModel.AutoStartEnabled)
            {
                _logger.Information($"[StartOnStartup] setting changed: try to switch to {viewModel.AutoStartEnabled}");
                // A false result means the startup registration could not be changed; the user is
                // prompted, and the view model is then reset to whatever the system reports.
                if (!_appStartup.SetApplicationStartupStatus(viewModel.AutoStartEnabled))
                {
                    _logger.Error(
                        $"[StartOnStartup] Failed to set start on startup setting to {viewModel.AutoStartEnabled}, show the pop dialog message");

                    // unable to register/deregister app for auto-start, show a modal dialog
                    // prompting the user to manually change the setting through systems preference.
                    var dialogResult = await _preferencesWindowService.ShowModalDialog(ds =>
                        ds.ShowModalPrompt(Strings.clouddrive_desktop_preferences_option_notavailable,
                            Strings.clouddrive_desktop_preferences_insufficientpermission_opensystempreferences));

                    // Only the positive button opens the system preference pane; any other result
                    // just dismisses the prompt.
                    if (dialogResult == DialogResult.PositiveActionClicked)
                    {
                        App.EventService.Publish(new LaunchSystemPreferenceIntent(CloudDriveLink.AutomationSystemPreferencePane.UrlPath));
                    }

                    // reset the AutoStartEnabled setting to what it was before the user flipped the switch
                    viewModel.AutoStartEnabled = _appStartup.GetApplicationStartupStatus();
                    _logger.Error(
                        $"[StartOnStartup] Failed to set value for AutoStartEnabled: resetting to {viewModel.AutoStartEnabled}");
                }
                else
                {
                    _logger.Information(
                        $"[StartOnStartup] Success changing AutoStartEnabled to {viewModel.AutoStartEnabled}");
                }

                // The metric records the final value, so after a failed switch it reports the
                // restored state rather than the one the user requested.
                var metricValue = viewModel.AutoStartEnabled ? Enabled : Disabled;
                App.AddBusinessMetric(BusinessMetrics.StartOnStartup, 1, metricValue);
            }

            // The retry runs only on a change from true to false. For example, a stored true with
            // a view model false triggers RetryIOSDeduped, while a stored false with a view model
            // true does not.
            if (_customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary !=
                viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary &&
                _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary)
            {
                _manualUploadService.RetryIOSDeduped();
            }

            _customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary =
                viewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary;
        }

        private Task SaveBandwidthSettings(PreferencesViewModel viewModel)
        {
            // A disabled throttle is stored as 0. For example, throttling on at 500 stores 500 and
            // records a 500 metric, while throttling off stores 0 and records no metric.
            _customerSettings.DownloadTransferKiloBytesPerSecond = viewModel.DownloadThrottlingEnabled
                ? viewModel.DownloadTransferKilobytesPerSecond
                : 0;
            _customerSettings.UploadTransferKiloBytesPerSecond = viewModel.UploadThrottlingEnabled
                ? viewModel.UploadTransferKilobytesPerSecond
                : 0;

            if (_customerSettings.DownloadTransferKiloBytesPerSecond > 0)
                App.AddBusinessMetric(BusinessMetrics.DownloadRateLimit, _customerSettings.DownloadTransferKiloBytesPerSecond, "Download Rate Selected", "Advanced Settings");

            if (_customerSettings.UploadTransferKiloBytesPerSecond > 0)
                App.AddBusinessMetric(BusinessMetrics.UploadRateLimit, _customerSettings.UploadTransferKiloBytesPerSecond, "Upload Rate Selected", "Advanced Settings");

            // Queue counts are compared before they are assigned, so each thread metric fires only
            // when its count changes and carries the new count.
            if (_customerSettings.UploadQueues != viewModel.UploadQueues)
                App.AddBusinessMetric(BusinessMetrics.UploadThread, viewModel.UploadQueues);

            if (_customerSettings.DownloadQueues != viewModel.DownloadQueues)
                App.AddBusinessMetric(BusinessMetrics.DownloadThread, viewModel.DownloadQueues);

            _customerSettings.UploadQueues = viewModel.UploadQueues;
            _customerSettings.DownloadQueues = viewModel.DownloadQueues;

            return Task.CompletedTask;
        }

        private async Task SaveSyncSettings(PreferencesViewModel viewModel)
        {
            if (_customerSettings.ExcludeNewCloudFolders != viewModel.ExcludeNewCloudFolders)
            {
                // The new value picks which pair of business and health metrics is recorded:
                // exclude or sync.
                App.AddBusinessMetric(viewModel.ExcludeNewCloudFolders ? BusinessMetrics.ExcludeNewCloudFolders : BusinessMetrics.SyncNewCloudFolders, 1);
                App.AddHealthMetric(viewModel.ExcludeNewCloudFolders ? HealthMetrics.Preferences.ExcludeNewCloudFolders : HealthMetrics.Preferences.SyncNewCloudFolders, 1);
            }

            _customerSettings.ExcludeNewCloudFolders = viewModel.ExcludeNewCloudFolders;

            // Sync settings that belong to the view model are then persisted by the view model
            // itself; this is the only save step that awaits other work.
            await viewModel.PersistSyncSettings().ConfigureAwait(false);
        }

        private Task SaveProxySettings(PreferencesViewModel viewModel)
        {
            // The proxy type is recorded as its text form and only when it changes. Server and
            // port are copied whatever the type, even though they are validated only for Manual.
            if (_customerSettings.ProxySettingsType != viewModel.ProxySettingsType)
                App.AddBusinessMetric(BusinessMetrics.ProxySettingsType, 1, $"{viewModel.ProxySettingsType}");

            _customerSettings.ProxySettingsType = viewModel.ProxySettingsType;
            _customerSettings.ProxyServer = viewModel.IpAddress;
            _customerSettings.ProxyPort = viewModel.PortNumber;

            return Task.CompletedTask;
        }

        private Task SaveBackupSettings(PreferencesViewModel viewModel)
        {
            // The interval is stored as the text of its converted expression. If the conversion
            // yields null, null is stored.
            _customerSettings.BackupItemInterval = viewModel.BackupItemInterval.ConvertToIntervalExpression()?.ToString();
            _customerSettings.ContentFilter = viewModel.ContentFilter;
            _customerSettings.EnableAutoConnect = viewModel.EnableAutoConnect;
            _customerSettings.EnableDeduplicationForPhotosAndVideos = viewModel.EnableDeduplicationForPhotosAndVideos;
            return Task.CompletedTask;
        }

        private async Task<bool> ValidatePreferences(PreferencesViewModel viewModel)
        {
            // Only a manual proxy has fields to check; every other type passes straight through.
            if (viewModel.ProxySettingsType != ProxySettingsType.Manual)
                return true;

            var isValidIpAddress = ProxyUriExtensions.IsHostNameValid(viewModel.IpAddress);
            // A missing port fails validation, just as a present but out-of-range value does.
            var isValidPortNumber = viewModel.PortNumber.HasValue && ProxyUriExtensions.IsPortNumberValid(viewModel.PortNumber.Value);

            if (!isValidIpAddress || !isValidPortNumber)
            {
                // The warning is awaited before false is returned, so the user has dismissed it
                // before ExecuteAsync skips the save.
                await _preferencesWindowService.ShowModalDialog(ds =>
                    ds.ShowWarning(Strings.clouddrive_desktop_preferences_proxy_warning_title,
                        Strings.clouddrive_desktop_preferences_proxy_warning_text)).ConfigureAwait(false);

                return false;
            }

            return true;
        }
    }
}
