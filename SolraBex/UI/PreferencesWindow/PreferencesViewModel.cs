/*
 * Presents account details and editable preferences to a preferences window, and holds changes
 * there until the caller acts on them. The constructor wires reactive subscriptions first and then
 * copies values from customer settings, app settings, customer info and the startup helper into
 * bindable properties, so the initial transfer rates already pass through the clamp and the proxy
 * rule. Properties that call SetDirtyIfChanged set IsDirty on a real change, while the others only
 * raise notifications. PersistSyncSettings applies selective-sync folder changes, asks the user to
 * confirm when needed, and announces them with an event. Dispose ends the subscriptions and the
 * owned selective-sync view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.SelectiveSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.PreferencesWindow {
    public class PreferencesViewModel : ReactiveLiteObject {
        public PreferencesViewModel([NotNull] IAppSettings appSettings,
                                    [NotNull] IAppStartup appStartup,
                                    [NotNull] ICustomerInfo customerInfo,
                                    [NotNull] ICustomerSettings customerSettings,
                                    [NotNull] SelectiveSyncWindowViewModel selectiveSyncWindowViewModel,
                                    [NotNull] ISelectiveSyncService selectiveSyncService,
                                    [NotNull] IEventService eventService,
                                    [NotNull] IDialogService dialogService) {
            // Every subscription below is added here and later kept in _scope, so one Dispose call
            // ends all of them.
            var scope = new CompositeDisposable();

            // Clamps the download rate whenever it changes, writing the result back through the
            // same property. If the clamped value differs, the second notification finds it
            // already in range and SetDirtyIfChanged stops there. For example, with bounds 10 and
            // 1000, typing 5 yields 10.
            this.ObservableForPropertyValue(vm => vm.DownloadTransferKilobytesPerSecond)
                .Subscribe(_ => DownloadTransferKilobytesPerSecond = AdjustInput(DownloadTransferKilobytesPerSecond,
                                                                                 appSettings
                                                                                    .CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond,
                                                                                 appSettings
                                                                                    .CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond))
                .WithScope(scope);

            // Same clamp for the upload rate, using the same bandwidth bounds as download.
            this.ObservableForPropertyValue(vm => vm.UploadTransferKilobytesPerSecond)
                .Subscribe(_ => UploadTransferKilobytesPerSecond = AdjustInput(UploadTransferKilobytesPerSecond,
                                                                               appSettings
                                                                                  .CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond,
                                                                               appSettings
                                                                                  .CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond))
                .WithScope(scope);

            // StartWith pushes the current settings first, so IsSyncEnabled is set as soon as this
            // subscribes and then refreshed each time Changed emits. HasFlag is true whenever the
            // Sync bit is set, even if other AppMode flags are set too.
            customerSettings.Changed.StartWith(customerSettings)
                            .Subscribe(settings => IsSyncEnabled = settings.AppMode.HasFlag(AppMode.Sync))
                            .WithScope(scope);

            //clear IpAddress and PortNumber if the selection is back to automatic
            this.ObservableForPropertyValue(vm => vm.ProxySettingsType)
                .Subscribe(_ => {
                    // Any type other than Manual clears both fields, while choosing Manual keeps
                    // whatever was entered.
                    if (ProxySettingsType != ProxySettingsType.Manual) {
                        IpAddress = String.Empty;
                        PortNumber = null;
                    }
                })
                .WithScope(scope);

            // Stored before the initial assignments below, and used by Dispose to end the
            // subscriptions.
            _scope = scope;

            CustomerName = customerInfo.Name;
            CustomerEmail = customerInfo.Email;
            MobileNumber = customerInfo.MobileNumber;
            NotificationsEnabled = customerSettings.ShowNotifications;
            // Read from the startup helper rather than from customer settings.
            AutoStartEnabled = appStartup.GetApplicationStartupStatus();
            ExcludeHiddenFiles = customerSettings.ExcludeHiddenFilesAndFolders;
            // A stored rate of zero means throttling is off, and any nonzero value turns it on.
            DownloadThrottlingEnabled = customerSettings.DownloadTransferKiloBytesPerSecond != 0;
            // When throttling is off, the field shows the app's default rate, so enabling it
            // starts from that value. A stored 0 gives false plus the default rate; a stored 500
            // gives true and 500. This assignment also runs the clamp subscription above.
            DownloadTransferKilobytesPerSecond = DownloadThrottlingEnabled
                                                     ? customerSettings.DownloadTransferKiloBytesPerSecond
                                                     : appSettings
                                                        .CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled;
            UploadThrottlingEnabled = customerSettings.UploadTransferKiloBytesPerSecond != 0;
            UploadTransferKilobytesPerSecond = UploadThrottlingEnabled
                                                   ? customerSettings.UploadTransferKiloBytesPerSecond
                                                   : appSettings
                                                      .CustomerSettingsDefaultBandwidthRateInKiloBytesPerSecondIfThrottlingIsEnabled;
            DownloadQueues = customerSettings.DownloadQueues;
            UploadQueues = customerSettings.UploadQueues;
            ExcludeNewCloudFolders = customerSettings.ExcludeNewCloudFolders;
            IsSyncEnabled = customerSettings.AppMode.HasFlag(AppMode.Sync);
            SelectiveSyncWindowViewModel = selectiveSyncWindowViewModel;
            // Must be set before IpAddress and PortNumber, because its subscription clears both
            // for non-Manual types; setting it afterward would wipe the server and port just
            // loaded.
            ProxySettingsType = customerSettings.ProxySettingsType;
            IpAddress = customerSettings.ProxyServer;
            PortNumber = customerSettings.ProxyPort;
            // Wraps the stored interval in a new BackupItemInterval instance.
            BackupItemInterval = new BackupItemInterval(customerSettings.BackupItemInterval);
            ContentFilter = customerSettings.ContentFilter;
            EnableAutoConnect = customerSettings.EnableAutoConnect;
            EnableNotificationBadging = customerSettings.EnableNotificationBadging;
            EnableDeduplicationForPhotosAndVideos = customerSettings.EnableDeduplicationForPhotosAndVideos;
            FilterOutPotientialDuplicatesFromApplePhotosLibrary = customerSettings.FilterOutPotentialDuplicatesFromApplePhotosLibrary;
            // Queue bounds come from app settings and are exposed for the view, but nothing in
            // this class clamps DownloadQueues or UploadQueues to them.
            MaxDownloadQueues = appSettings.CustomerSettingsMaxSupportedDownloadQueues;
            MinDownloadQueues = appSettings.CustomerSettingsMinSupportedDownloadQueues;
            MaxUploadQueues = appSettings.CustomerSettingsMaxSupportedUploadQueues;
            MinUploadQueues = appSettings.CustomerSettingsMinSupportedUploadQueues;
            // The assignments above went through SetDirtyIfChanged and set IsDirty, so the flag is
            // reset by writing the field directly, which raises no change notification.
            _isDirty = false;

            _selectiveSyncService = selectiveSyncService;
            _eventService = eventService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Does nothing and completes at once when sync mode is off.
        /// </summary>
        public async Task PersistSyncSettings() {
            if (!IsSyncEnabled) {
                return;
            }

            // changes lists the folders whose check state was altered in the selective-sync view,
            // along with how many were switched off.
            var changes = _selectiveSyncWindowViewModel.GetSelectiveSyncChanges();
            var applySyncSettings = true;
            // Only switching folders off asks for confirmation; changes that only switch folders
            // on apply without a dialog. ConfigureAwait(false) lets the rest of the method
            // continue off the captured context.
            if (changes.SwitchedOffCount > 0) {
                var selectiveSyncConfirmationResult = await _dialogService
                                                           .ShowModalDialog(Strings
                                                                              .clouddrive_desktop_selectivesyncwindow_confirmationbody,
                                                                            Strings
                                                                               .clouddrive_desktop_selectivesyncwindow_confirmationbody,
                                                                            Strings
                                                                               .clouddrive_desktop_preferences_okButton,
                                                                            Strings.clouddrive_desktop_cancel,
                                                                            false)
                                                           .ConfigureAwait(false);
                // Any result other than PositiveActionClicked drops every change, including
                // folders that were switched on.
                applySyncSettings = selectiveSyncConfirmationResult == DialogResult.PositiveActionClicked;
            }

            if (applySyncSettings) {
                // All node updates start together and run concurrently. A node is passed true
                // unless IsChecked equals false, so a null state (if the type allows one) counts
                // as selected. With no changed folders, WhenAll completes at once and no event is
                // published.
                await Task.WhenAll(changes.ChangedFolders
                                          .Select(changedNode => _selectiveSyncService.UpdateNode(changedNode.Node,
                                                                                                  !(changedNode.IsChecked ==
                                                                                                    false))))
                          .ContinueWith(_ => {
                              // OnlyOnRanToCompletion publishes the event only if every update
                              // succeeded. If any update faults or is canceled, the continuation
                              // is canceled, and the await throws TaskCanceledException rather
                              // than the update's own exception.
                              if (changes.ChangedFolders.Any()) {
                                  _eventService.Publish(new SyncSettingsChangedEvent());
                              }
                          }, TaskContinuationOptions.OnlyOnRanToCompletion)
                          .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Set true by SetDirtyIfChanged on the first real change to a tracked property. Within
        /// this class it is cleared only by the direct field write at the end of the constructor.
        /// </summary>
        public bool IsDirty {
            get => _isDirty;
            set => this.RaiseAndSetIfChanged(ref _isDirty, value);
        }

        /// <summary>
        /// The account fields are display values loaded once from customer info, and they never set
        /// IsDirty.
        /// </summary>
        public string CustomerName {
            get => _customerName;
            set => this.RaiseAndSetIfChanged(ref _customerName, value);
        }

        public string CustomerEmail {
            get => _customerEmail;
            set => this.RaiseAndSetIfChanged(ref _customerEmail, value);
        }

        public string MobileNumber {
            get => _mobileNumber;
            set => this.RaiseAndSetIfChanged(ref _mobileNumber, value);
        }

        /// <summary>
        /// This property and the following ones up to UploadQueues, except the Min/Max bounds, set
        /// IsDirty when their value changes.
        /// </summary>
        public bool NotificationsEnabled {
            get => _notificationsEnabled;
            set => this.SetDirtyIfChanged(ref _notificationsEnabled, value);
        }

        public bool AutoStartEnabled {
            get => _autoStartEnabled;
            set => this.SetDirtyIfChanged(ref _autoStartEnabled, value);
        }

        public bool ExcludeHiddenFiles {
            get => _excludeHiddenFiles;
            set => this.SetDirtyIfChanged(ref _excludeHiddenFiles, value);
        }

        public bool DownloadThrottlingEnabled {
            get => _downloadThrottlingEnabled;
            set => this.SetDirtyIfChanged(ref _downloadThrottlingEnabled, value);
        }

        public bool UploadThrottlingEnabled {
            get => _uploadThrottlingEnabled;
            set => this.SetDirtyIfChanged(ref _uploadThrottlingEnabled, value);
        }

        /// <summary>
        /// In kilobytes per second, kept within the app's bandwidth bounds by the constructor
        /// subscription. The value is kept even while DownloadThrottlingEnabled is false.
        /// </summary>
        public int DownloadTransferKilobytesPerSecond {
            get => _downloadRateCap;
            set => this.SetDirtyIfChanged(ref _downloadRateCap, value);
        }

        public int UploadTransferKilobytesPerSecond {
            get => _uploadRateCap;
            set => this.SetDirtyIfChanged(ref _uploadRateCap, value);
        }

        public int DownloadQueues {
            get => _downloadQueues;
            set => this.SetDirtyIfChanged(ref _downloadQueues, value);
        }

        /// <summary>
        /// Bounds for the queue counts, assigned once from app settings; changing them does not set
        /// IsDirty.
        /// </summary>
        public int MinDownloadQueues {
            get => _minDownloadQueues;
            set => this.RaiseAndSetIfChanged(ref _minDownloadQueues, value);
        }

        public int MaxDownloadQueues {
            get => _maxDownloadQueues;
            set => this.RaiseAndSetIfChanged(ref _maxDownloadQueues, value);
        }

        public int UploadQueues {
            get => _uploadQueues;
            set => this.SetDirtyIfChanged(ref _uploadQueues, value);
        }

        public int MinUploadQueues {
            get => _minUploadQueues;
            set => this.RaiseAndSetIfChanged(ref _minUploadQueues, value);
        }

        public int MaxUploadQueues {
            get => _maxUploadQueues;
            set => this.RaiseAndSetIfChanged(ref _maxUploadQueues, value);
        }

        /// <summary>
        /// From here on, properties raise notifications but never set IsDirty, so changing only
        /// these leaves IsDirty as it was.
        /// </summary>
        public bool ExcludeNewCloudFolders {
            get => _excludeNewCloudFolders;
            set => this.RaiseAndSetIfChanged(ref _excludeNewCloudFolders, value);
        }

        /// <summary>
        /// Changing this to anything other than Manual clears IpAddress and PortNumber through the
        /// constructor subscription.
        /// </summary>
        public ProxySettingsType ProxySettingsType {
            get => _proxySettingsType;
            set => this.RaiseAndSetIfChanged(ref _proxySettingsType, value);
        }

        public string IpAddress {
            get => _ipAddress;
            set => this.RaiseAndSetIfChanged(ref _ipAddress, value);
        }

        /// <summary>
        /// Null means no port, and it is reset to null whenever the proxy type is not Manual.
        /// </summary>
        public int? PortNumber {
            get => _portNumber;
            set => this.RaiseAndSetIfChanged(ref _portNumber, value);
        }

        public bool Saving {
            get => _saving;
            set => this.RaiseAndSetIfChanged(ref _saving, value);
        }

        public bool IsSyncEnabled {
            get => _isSyncEnabled;
            set => this.RaiseAndSetIfChanged(ref _isSyncEnabled, value);
        }

        /// <summary>
        /// Owned by this view model: Dispose disposes it and sets it to null. PersistSyncSettings
        /// reads changes from it.
        /// </summary>
        public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel {
            get => _selectiveSyncWindowViewModel;
            set => this.RaiseAndSetIfChanged(ref _selectiveSyncWindowViewModel, value);
        }

        public BackupItemInterval BackupItemInterval {
            get => _backupItemInterval;
            set => this.RaiseAndSetIfChanged(ref _backupItemInterval, value);
        }

        public ContentFilter ContentFilter {
            get => _contentFilter;
            set => this.RaiseAndSetIfChanged(ref _contentFilter, value);
        }

        public bool EnableAutoConnect {
            get => _enableAutoConnect;
            set => this.RaiseAndSetIfChanged(ref _enableAutoConnect, value);
        }

        public bool EnableNotificationBadging {
            get => _enableNotificationBadging;
            set => this.RaiseAndSetIfChanged(ref _enableNotificationBadging, value);
        }

        public bool EnableDeduplicationForPhotosAndVideos {
            get => _enableDeduplicationForPhotosAndVideos;
            set => this.RaiseAndSetIfChanged(ref _enableDeduplicationForPhotosAndVideos, value);
        }

        public bool FilterOutPotientialDuplicatesFromApplePhotosLibrary {
            get => _filterOutPotientialDuplicatesFromApplePhotosLibrary;
            set => this.RaiseAndSetIfChanged(ref _filterOutPotientialDuplicatesFromApplePhotosLibrary, value);
        }

        /// <summary>
        /// Clamps input to the inclusive range; with bounds 10 and 100, 5 becomes 10, 150 becomes
        /// 100 and 50 stays 50. The lower check runs first, so if minSupported exceeds
        /// maxSupported, an input below the minimum returns the minimum.
        /// </summary>
        private int AdjustInput(int input, int minSupported, int maxSupported) {
            if (input < minSupported) {
                return minSupported;
            }

            if (input > maxSupported) {
                return maxSupported;
            }

            return input;
        }

        /// <summary>
        /// Works like RaiseAndSetIfChanged but also sets IsDirty; CallerMemberName fills
        /// propertyName with the calling property's name.
        /// </summary>
        private TRet SetDirtyIfChanged<TRet>(ref TRet backingField,
                                             TRet newValue,
                                             [CallerMemberName] string propertyName = null) {
            // Values equal by the default comparer return early, so assigning the same value
            // neither raises a notification nor sets IsDirty.
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue)) {
                return newValue;
            }

            // IsDirty is set before the property notification, so handlers of that notification
            // already see IsDirty as true.
            IsDirty = true;
            return this.RaiseAndSetIfChanged(ref backingField, newValue, propertyName);
        }

        /// <summary>
        /// Runs the same cleanup whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Ends the four constructor subscriptions so no further property or settings callbacks
            // reach this instance.
            _scope.Dispose();
            // The null check and reset let a second Dispose skip the child that was already
            // disposed.
            _selectiveSyncWindowViewModel?.Dispose();
            _selectiveSyncWindowViewModel = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds the CompositeDisposable built in the constructor.
        /// </summary>
        private readonly IDisposable _scope;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IEventService _eventService;
        private readonly IDialogService _dialogService;
        private bool _isDirty;
        private bool _autoStartEnabled;
        private string _customerEmail;
        private string _customerName;
        /// <summary>
        /// Backs DownloadTransferKilobytesPerSecond in kilobytes per second; _uploadRateCap does
        /// the same for upload.
        /// </summary>
        private int _downloadRateCap;
        private bool _downloadThrottlingEnabled;
        private bool _excludeHiddenFiles;
        private int _downloadQueues;
        private int _minDownloadQueues;
        private int _maxDownloadQueues;
        private int _uploadQueues;
        private int _minUploadQueues;
        private int _maxUploadQueues;
        private string _mobileNumber;
        private bool _notificationsEnabled;
        private int _uploadRateCap;
        private bool _uploadThrottlingEnabled;
        private bool _excludeNewCloudFolders;
        private bool _saving;
        private SelectiveSyncWindowViewModel _selectiveSyncWindowViewModel;
        private ProxySettingsType _proxySettingsType;
        private string _ipAddress;
        private int? _portNumber;
        private bool _isSyncEnabled;
        private BackupItemInterval _backupItemInterval;
        private ContentFilter _contentFilter;
        private bool _enableAutoConnect;
        private bool _enableNotificationBadging;
        private bool _enableDeduplicationForPhotosAndVideos;
        private bool _filterOutPotientialDuplicatesFromApplePhotosLibrary;
    }
}
