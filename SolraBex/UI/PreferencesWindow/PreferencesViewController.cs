/*
 * Presents the preferences window and keeps its tab views and a single PreferencesViewModel in
 * step. The constructor builds the views, then Initialize copies the view model's values into the
 * controls (Load), adds the tabs and subscribes to control events (WireEvents). From then on, most
 * control changes are written straight back to the view model. Text fields are committed when
 * editing ends or when OK is clicked, and the buttons publish intents for other code to handle.
 * Every subscription goes through WithScope with _scope, and Dispose disposes that scope before
 * the views.
 */
namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    using System;
    using System.Text.RegularExpressions;
    using AppKit;
    using Autofac;
    using Amazon.CloudDrive.Helpers;
    using Infrastructure;
    using Intents;
    using Resources;
    using Serilog;
    using Serilog.Context;
    using SelectiveSync;
    using ReactiveUI;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using UI.Helpers;

    public class PreferencesViewController : NSViewController
    {
        /// <summary>
        /// The view model is both the source of the initial control values and the target of every
        /// edit made in the window.
        /// </summary>
        private readonly PreferencesViewModel _preferencesViewModel;
        private readonly SyncPreferencesTabView _syncPreferencesTabView;
        private readonly BackupPreferencesTabView _backupPreferencesTabView;
        private readonly BandwidthPreferencesTabView _bandwidthPreferencesTabView;
        private readonly GeneralPreferencesTabView _generalPreferencesTabView;
        private readonly ProxyPreferencesTabView _proxyPreferencesTabView;

        /// <summary>
        /// Receives every subscription made in WireEvents through WithScope, and is disposed first
        /// in Dispose.
        /// </summary>
        private CompositeDisposable _scope;

        public PreferencesViewController(PreferencesViewModel preferencesViewModel)
        {
            // A null view model is rejected here, because Load reads from it straight away.
            if (preferencesViewModel == null)
                throw new System.ArgumentNullException(nameof (preferencesViewModel), "[NullGuard] preferencesViewModel is null.");
            this._preferencesViewModel = preferencesViewModel;
            this._scope = new CompositeDisposable();
            // Set before the tab views are built, because the View property casts base.View to
            // PreferencesView and Initialize uses it at once.
            base.View = new PreferencesView();
            this._syncPreferencesTabView = new SyncPreferencesTabView();
            this._backupPreferencesTabView = new BackupPreferencesTabView();
            this._bandwidthPreferencesTabView = new BandwidthPreferencesTabView();
            this._generalPreferencesTabView = new GeneralPreferencesTabView();
            this._proxyPreferencesTabView = new ProxyPreferencesTabView();
            // Runs last, after every tab view field has been assigned, since Load and WireEvents
            // use all of them.
            this.Initialize();
        }

        private void Initialize()
        {
            // Load runs before WireEvents, so the values it writes into the controls are written
            // while no subscriptions exist yet.
            this.Load();
            this.View.TabControl.Add(this._generalPreferencesTabView);
            this.View.TabControl.Add(this._syncPreferencesTabView);
            this.View.TabControl.Add(this._bandwidthPreferencesTabView);
            this.View.TabControl.Add(this._proxyPreferencesTabView);
            this.WireEvents();
        }

        private void Load()
        {
            // The e-mail wins when it is non-empty. With an empty or null e-mail, the mobile
            // number is shown instead, even if that is itself empty.
            string str = !string.IsNullOrEmpty(this._preferencesViewModel.CustomerEmail) ? this._preferencesViewModel.CustomerEmail : this._preferencesViewModel.MobileNumber;

            // Each pair of radio states is set as exact complements of one flag. For example,
            // UploadThrottlingEnabled = true checks "limit to" and clears "don't limit".
            this._bandwidthPreferencesTabView.UploadRateDontLimitCheck = !this._preferencesViewModel.UploadThrottlingEnabled;
            this._bandwidthPreferencesTabView.UploadRateLimitToCheck = this._preferencesViewModel.UploadThrottlingEnabled;
            this._bandwidthPreferencesTabView.DownloadRateDontLimitCheck = !this._preferencesViewModel.DownloadThrottlingEnabled;
            this._bandwidthPreferencesTabView.DownloadRateLimitToCheck = this._preferencesViewModel.DownloadThrottlingEnabled;
            this._bandwidthPreferencesTabView.UploadRateInputField.StringValue = this._preferencesViewModel.UploadTransferKilobytesPerSecond.ToString();
            this._bandwidthPreferencesTabView.DownloadRateInputField.StringValue = this._preferencesViewModel.DownloadTransferKilobytesPerSecond.ToString();
            // Each slider gets the view model's minimum, maximum and current queue count.
            this._bandwidthPreferencesTabView.SetSliderAndLabels(this._bandwidthPreferencesTabView.UploadSlider, this._preferencesViewModel.MinUploadQueues, this._preferencesViewModel.MaxUploadQueues, this._preferencesViewModel.UploadQueues);
            this._bandwidthPreferencesTabView.SetSliderAndLabels(this._bandwidthPreferencesTabView.DownloadSlider, this._preferencesViewModel.MinDownloadQueues, this._preferencesViewModel.MaxDownloadQueues, this._preferencesViewModel.DownloadQueues);

            // Rate fields are only editable while throttling is on, matching the radio state set
            // above.
            this.SetUploadRateLimitFieldIsEditable(this._preferencesViewModel.UploadThrottlingEnabled);
            this.SetDownloadRateLimitFieldIsEditable(this._preferencesViewModel.DownloadThrottlingEnabled);

            this._generalPreferencesTabView.SetCustomerIdentifier(str);
            this._generalPreferencesTabView.SetCustomerName(this._preferencesViewModel.CustomerName);
            this._generalPreferencesTabView.StartOnStartup = this._preferencesViewModel.AutoStartEnabled;
            // The view shows "include" while the view model stores "exclude", so the value is
            // negated here and again in the checkbox handler in WireEvents.
            this._generalPreferencesTabView.IncludeHiddenFiles = !this._preferencesViewModel.ExcludeHiddenFiles;
            this._generalPreferencesTabView.EnableAutoConnect = this._preferencesViewModel.EnableAutoConnect;
            this._generalPreferencesTabView.EnableNotificationBadging = this._preferencesViewModel.EnableNotificationBadging;
            this._generalPreferencesTabView.FilterOutPotientialDuplicatesFromApplePhotosLibrary = this._preferencesViewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary;

            this._syncPreferencesTabView.SelectiveSyncButton.Enabled = this._preferencesViewModel.IsSyncEnabled;
            this._syncPreferencesTabView.ExcludeNewCloudFolders = this._preferencesViewModel.ExcludeNewCloudFolders;
            this._syncPreferencesTabView.ExcludeNewCloudFoldersCheck.Enabled = this._preferencesViewModel.IsSyncEnabled;

            // Address and port are copied only for Manual. For any other type, the calls below
            // make the fields non-editable, which also clears them.
            if (this._preferencesViewModel.ProxySettingsType == ProxySettingsType.Manual)
            {
                this._proxyPreferencesTabView.ProxyServerAddressInputField.StringValue = this._preferencesViewModel.IpAddress ?? string.Empty;
                // A null port shows as an empty field rather than a number.
                this._proxyPreferencesTabView.ProxyServerPortInputField.StringValue = this._preferencesViewModel.PortNumber?.ToString() ?? string.Empty;
            }

            // Exactly one of the three proxy radio states ends up checked for each of the three
            // enum values compared here.
            this._proxyPreferencesTabView.AutoDetectProxyCheck = this._preferencesViewModel.ProxySettingsType == ProxySettingsType.AutoDetect;
            this._proxyPreferencesTabView.NoProxyCheck = this._preferencesViewModel.ProxySettingsType == ProxySettingsType.NoProxy;
            this._proxyPreferencesTabView.ManualProxyCheck = this._preferencesViewModel.ProxySettingsType == ProxySettingsType.Manual;
            this.SetProxyServerAddressFieldIsEditable(this._preferencesViewModel.ProxySettingsType == ProxySettingsType.Manual);
            this.SetProxyPortFieldIsEditable(this._preferencesViewModel.ProxySettingsType == ProxySettingsType.Manual);
        }

        /// <summary>
        /// Connects control events to view model writes and intent publishing. Text fields are
        /// committed on editing end, on OK, or both, while checkboxes, sliders and radios write
        /// immediately.
        /// </summary>
        private void WireEvents()
        {
            // Commits all four free-text fields into the view model. A value typed without ending
            // editing would otherwise be missing when OK is handled.
            Action<Unit> fn = (Unit Unit) =>
            {
                this.SaveDownloadRateEntry();
                this.SaveUploadRateEntry();
                this.SaveProxyIpAddress();
                this.SaveProxyPortNumber();
            };

            // Do runs fn on each OK click before the click reaches PublishIntent, so the
            // ApplyAndClose intent sees the committed values.
            this.View.OkButton.AsObservable().Do(fn).PublishIntent(() => new PreferencesActionIntent(CloseAction.ApplyAndClose, this._preferencesViewModel)).WithScope(this._scope);
            // Cancel does not run fn, so text still being edited is not committed. Values already
            // written to the view model by other handlers stay there.
            this.View.CancelButton.AsObservable().PublishIntent(() => new PreferencesActionIntent(CloseAction.Close, this._preferencesViewModel)).WithScope(this._scope);
            this._generalPreferencesTabView.SignoutButton.PublishIntent(() => new DeregisterUserIntent()).WithScope(this._scope);
            this._generalPreferencesTabView.ManageStorageButton.PublishIntent(() => new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage)).WithScope(this._scope);

            // Saving may change off the main thread. The update is moved to
            // RxApp.MainThreadScheduler before ToggleBusyState touches AppKit controls.
            this._preferencesViewModel.ObservableForPropertyValue(prop => prop.Saving)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(this.ToggleBusyState)
                .WithScope(this._scope);

            // The handler ignores the emitted value and reads the checkbox state from the view at
            // the moment the event fires.
            this._syncPreferencesTabView.ExcludeNewCloudFoldersObservable
                .Subscribe(_ => this._preferencesViewModel.ExcludeNewCloudFolders = this._syncPreferencesTabView.ExcludeNewCloudFolders)
                .WithScope(this._scope);

            this._syncPreferencesTabView.SelectiveSyncButton.AsObservable().PublishIntent(() => new ShowSelectiveSyncWindowIntent(SelectiveSyncWindowSource.Preferences, this._preferencesViewModel.SelectiveSyncWindowViewModel)).WithScope(this._scope);
            this._syncPreferencesTabView.EnableSyncButton.AsObservable().PublishIntent(() => new EnableSyncIntent(ToggleSyncSource.FromPreferences)).WithScope(this._scope);
            this._syncPreferencesTabView.DisableSyncButton.AsObservable().PublishIntent(() => new DisableSyncIntent(ToggleSyncSource.FromPreferences)).WithScope(this._scope);

            // StartWith pushes the current value first, so the enable and disable buttons are set
            // up right away, not only after the first change.
            this._preferencesViewModel.ObservableForPropertyValue(x => x.IsSyncEnabled)
                .StartWith(this._preferencesViewModel.IsSyncEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isSyncEnabled =>
                {
                    // Only one of the two sync buttons is visible at a time. The selective-sync
                    // button and the exclude checkbox follow the same flag.
                    this._syncPreferencesTabView.DisableSyncButton.Hidden = !isSyncEnabled;
                    this._syncPreferencesTabView.EnableSyncButton.Hidden = isSyncEnabled;
                    this._syncPreferencesTabView.SelectiveSyncButton.Enabled = isSyncEnabled;
                    this._syncPreferencesTabView.ExcludeNewCloudFoldersCheck.Enabled = isSyncEnabled;
                })
                .WithScope(this._scope);

            // Keeps only digits as the user types. For example, "12a3" becomes "123" and "-5"
            // becomes "5", so the fields never hold a sign or letters.
            this._bandwidthPreferencesTabView.UploadRateInputField.TextChangedAsObservable().Subscribe(_ => this._bandwidthPreferencesTabView.UploadRateInputField.StringValue = this.StripNonNumericValues(this._bandwidthPreferencesTabView.UploadRateInputField.StringValue)).WithScope(this._scope);
            this._bandwidthPreferencesTabView.DownloadRateInputField.TextChangedAsObservable().Subscribe(_ => this._bandwidthPreferencesTabView.DownloadRateInputField.StringValue = this.StripNonNumericValues(this._bandwidthPreferencesTabView.DownloadRateInputField.StringValue)).WithScope(this._scope);

            // Fires for the "don't limit" radio. The field is locked and any open edit is
            // abandoned only when this radio is checked. The throttling flag is written in either
            // case.
            this._bandwidthPreferencesTabView.UploadRateDontLimitRadioButton.Subscribe(_ =>
            {
                if (this._bandwidthPreferencesTabView.UploadRateDontLimitCheck)
                {
                    this.SetUploadRateLimitFieldIsEditable(false);
                    this._bandwidthPreferencesTabView.UploadRateInputField.AbortEditing();
                }
                this._preferencesViewModel.UploadThrottlingEnabled = !this._bandwidthPreferencesTabView.UploadRateDontLimitCheck;
            }).WithScope(this._scope);

            // The counterpart for "limit to": when checked, the field is made editable and given
            // keyboard focus so the user can type a rate at once.
            this._bandwidthPreferencesTabView.UploadRateLimitToRadioButton.Subscribe(_ =>
            {
                if (this._bandwidthPreferencesTabView.UploadRateLimitToCheck)
                {
                    this.SetUploadRateLimitFieldIsEditable(true);
                    this._bandwidthPreferencesTabView.UploadRateInputField.BecomeFirstResponder();
                }
                this._preferencesViewModel.UploadThrottlingEnabled = this._bandwidthPreferencesTabView.UploadRateLimitToCheck;
            }).WithScope(this._scope);

            this._bandwidthPreferencesTabView.DownloadRateDontLimitRadioButton.Subscribe(_ =>
            {
                if (this._bandwidthPreferencesTabView.DownloadRateDontLimitCheck)
                {
                    this.SetDownloadRateLimitFieldIsEditable(false);
                    this._bandwidthPreferencesTabView.DownloadRateInputField.AbortEditing();
                }
                this._preferencesViewModel.DownloadThrottlingEnabled = !this._bandwidthPreferencesTabView.DownloadRateDontLimitCheck;
            }).WithScope(this._scope);

            this._bandwidthPreferencesTabView.DownloadRateLimitToRadioButton.Subscribe(_ =>
            {
                if (this._bandwidthPreferencesTabView.DownloadRateLimitToCheck)
                {
                    this.SetDownloadRateLimitFieldIsEditable(true);
                    this._bandwidthPreferencesTabView.DownloadRateInputField.BecomeFirstResponder();
                }
                this._preferencesViewModel.DownloadThrottlingEnabled = this._bandwidthPreferencesTabView.DownloadRateLimitToCheck;
            }).WithScope(this._scope);

            // Ending an edit commits the rate at once. SaveUploadRateEntry then rewrites the field
            // from the view model.
            this._bandwidthPreferencesTabView.UploadRateInputField.EditingEndedAsObservable().Subscribe(_ => this.SaveUploadRateEntry()).WithScope(this._scope);
            this._bandwidthPreferencesTabView.DownloadRateInputField.EditingEndedAsObservable().Subscribe(_ => this.SaveDownloadRateEntry()).WithScope(this._scope);

            // Slider values go to the view model without any range check here. The range comes
            // from the minimum and maximum passed to SetSliderAndLabels in Load.
            this._bandwidthPreferencesTabView.UploadSlider.AsObservable().Subscribe(i => this._preferencesViewModel.UploadQueues = i).WithScope(this._scope);
            this._bandwidthPreferencesTabView.DownloadSlider.AsObservable().Subscribe(i => this._preferencesViewModel.DownloadQueues = i).WithScope(this._scope);

            this._generalPreferencesTabView.StartOnStartupCheck.Subscribe(_ => this._preferencesViewModel.AutoStartEnabled = this._generalPreferencesTabView.StartOnStartup).WithScope(this._scope);
            // Negated to match the inverted mapping in Load.
            this._generalPreferencesTabView.IncludeHiddenFilesCheck.Subscribe(_ => this._preferencesViewModel.ExcludeHiddenFiles = !this._generalPreferencesTabView.IncludeHiddenFiles).WithScope(this._scope);
            this._generalPreferencesTabView.EnableExternalDriveCheck.Subscribe(_ => this._preferencesViewModel.EnableAutoConnect = this._generalPreferencesTabView.EnableAutoConnect).WithScope(this._scope);
            this._generalPreferencesTabView.EnableNotificationBadgingCheck.Subscribe(_ => this._preferencesViewModel.EnableNotificationBadging = this._generalPreferencesTabView.EnableNotificationBadging).WithScope(this._scope);
            this._generalPreferencesTabView.FilterOutPotientialDuplicatesFromApplePhotosLibraryCheck.Subscribe(_ => this._preferencesViewModel.FilterOutPotientialDuplicatesFromApplePhotosLibrary = this._generalPreferencesTabView.FilterOutPotientialDuplicatesFromApplePhotosLibrary).WithScope(this._scope);
            // Choosing no proxy locks both fields, which also empties them, and clears the stored
            // address and port. Switching back to Manual later does not restore them.
            this._proxyPreferencesTabView.NoProxyRadioButton.Subscribe(_ =>
            {
                this.SetProxyServerAddressFieldIsEditable(false);
                this.SetProxyPortFieldIsEditable(false);
                this._preferencesViewModel.ProxySettingsType = ProxySettingsType.NoProxy;
                this._preferencesViewModel.IpAddress = string.Empty;
                this._preferencesViewModel.PortNumber = new int?();
            }).WithScope(this._scope);
            this._proxyPreferencesTabView.AutoDetectRadioButton.Subscribe(_ =>
            {
                this.SetProxyServerAddressFieldIsEditable(false);
                this.SetProxyPortFieldIsEditable(false);
                this._preferencesViewModel.ProxySettingsType = ProxySettingsType.AutoDetect;
                this._preferencesViewModel.IpAddress = string.Empty;
                this._preferencesViewModel.PortNumber = new int?();
            }).WithScope(this._scope);
            // Manual only unlocks the fields and focuses the address. The address and port reach
            // the view model later, through the editing-end handlers or OK.
            this._proxyPreferencesTabView.ManualRadioButton.Subscribe(_ =>
            {
                this.SetProxyServerAddressFieldIsEditable(true);
                this.SetProxyPortFieldIsEditable(true);
                this._preferencesViewModel.ProxySettingsType = ProxySettingsType.Manual;
                this._proxyPreferencesTabView.ProxyServerAddressInputField.BecomeFirstResponder();
            }).WithScope(this._scope);
            this._proxyPreferencesTabView.ProxyServerPortInputField.EditingEndedAsObservable().Subscribe(_ => this.SaveProxyPortNumber()).WithScope(this._scope);
            // Port text is filtered to digits in the same way as the rate fields.
            this._proxyPreferencesTabView.ProxyServerPortInputField.TextChangedAsObservable().Subscribe(_ => this._proxyPreferencesTabView.ProxyServerPortInputField.StringValue = this.StripNonNumericValues(this._proxyPreferencesTabView.ProxyServerPortInputField.StringValue)).WithScope(this._scope);
            this._proxyPreferencesTabView.ProxyServerAddressInputField.EditingEndedAsObservable().Subscribe(_ => this.SaveProxyIpAddress()).WithScope(this._scope);
        }

        /// <summary>
        /// Any text that int.TryParse rejects becomes 0. Since the fields hold only digits, this
        /// means an empty string or a value above int.MaxValue; "" and "99999999999" both give 0.
        /// </summary>
        private int ConvertToInt(string input)
        {
            int result;
            if (!int.TryParse(input, out result))
                return 0;

            return result;
        }

        private string StripNonNumericValues(string input)
        {
            // Removes every character that is not a decimal digit, including spaces, signs and
            // separators; "1,024" becomes "1024".
            return Regex.Replace(input, @"[^\d]", string.Empty);
        }

        /// <summary>
        /// Writes the parsed rate into the view model, then shows the view model's value back in
        /// the field. An empty field therefore reads "0", and "007" reads "7".
        /// </summary>
        private void SaveDownloadRateEntry()
        {
            this._preferencesViewModel.DownloadTransferKilobytesPerSecond = this.ConvertToInt(this._bandwidthPreferencesTabView.DownloadRateInputField.StringValue);
            this._bandwidthPreferencesTabView.DownloadRateInputField.StringValue = this._preferencesViewModel.DownloadTransferKilobytesPerSecond.ToString();
        }

        /// <summary>
        /// Same round trip as SaveDownloadRateEntry, for the upload field and property.
        /// </summary>
        private void SaveUploadRateEntry()
        {
            this._preferencesViewModel.UploadTransferKilobytesPerSecond = this.ConvertToInt(this._bandwidthPreferencesTabView.UploadRateInputField.StringValue);
            this._bandwidthPreferencesTabView.UploadRateInputField.StringValue = this._preferencesViewModel.UploadTransferKilobytesPerSecond.ToString();
        }

        /// <summary>
        /// While busy, OK shows the applying text and OK, Cancel and both sync toggles are
        /// disabled. When busy is false, all of them come back with the normal OK title.
        /// </summary>
        private void ToggleBusyState(bool busy)
        {
            this.View.OkButton.Title = busy ? Strings.clouddrive_desktop_applying : Strings.clouddrive_desktop_preferences_okButton;
            this.View.OkButton.Enabled = !busy;
            this.View.CancelButton.Enabled = !busy;
            this._syncPreferencesTabView.DisableSyncButton.Enabled = !busy;
            this._syncPreferencesTabView.EnableSyncButton.Enabled = !busy;
        }

        /// <summary>
        /// Editable and Selectable change together so a locked field can neither be typed into nor
        /// selected. The text colour marks which state it is in.
        /// </summary>
        private void SetUploadRateLimitFieldIsEditable(bool editable)
        {
            this._bandwidthPreferencesTabView.UploadRateInputField.Editable = editable;
            this._bandwidthPreferencesTabView.UploadRateInputField.Selectable = editable;
            this._bandwidthPreferencesTabView.UploadRateInputField.TextColor = editable ? UIExtensions.NormalNonTitleTextColor : UIExtensions.NonSelectableTextColor;
        }

        private void SetDownloadRateLimitFieldIsEditable(bool editable)
        {
            this._bandwidthPreferencesTabView.DownloadRateInputField.Editable = editable;
            this._bandwidthPreferencesTabView.DownloadRateInputField.Selectable = editable;
            this._bandwidthPreferencesTabView.DownloadRateInputField.TextColor = editable ? UIExtensions.NormalNonTitleTextColor : UIExtensions.NonSelectableTextColor;
        }

        /// <summary>
        /// Unlike the rate fields, locking a proxy field also greys its background and clears its
        /// text, so a switch to NoProxy or AutoDetect leaves no stale address shown.
        /// </summary>
        private void SetProxyServerAddressFieldIsEditable(bool editable)
        {
            this._proxyPreferencesTabView.ProxyServerAddressInputField.Editable = editable;
            this._proxyPreferencesTabView.ProxyServerAddressInputField.Selectable = editable;
            this._proxyPreferencesTabView.ProxyServerAddressInputField.BackgroundColor = editable ? NSColor.White : UIExtensions.NonSelectableTextColor;
            this._proxyPreferencesTabView.ProxyServerAddressInputField.TextColor = editable ? UIExtensions.NormalNonTitleTextColor : UIExtensions.NonSelectableTextColor;

            // Enabling keeps the current text; only locking clears it.
            if (editable)
                return;

            this._proxyPreferencesTabView.ProxyServerAddressInputField.StringValue = string.Empty;
        }

        /// <summary>
        /// Same locking rules as the address field, applied to the port field.
        /// </summary>
        private void SetProxyPortFieldIsEditable(bool editable)
        {
            this._proxyPreferencesTabView.ProxyServerPortInputField.Editable = editable;
            this._proxyPreferencesTabView.ProxyServerPortInputField.Selectable = editable;
            this._proxyPreferencesTabView.ProxyServerPortInputField.BackgroundColor = editable ? NSColor.White : UIExtensions.NonSelectableTextColor;
            this._proxyPreferencesTabView.ProxyServerPortInputField.TextColor = editable ? UIExtensions.NormalNonTitleTextColor : UIExtensions.NonSelectableTextColor;

            if (editable)
                return;

            this._proxyPreferencesTabView.ProxyServerPortInputField.StringValue = string.Empty;
        }

        /// <summary>
        /// The address is stored exactly as typed, with no parsing or trimming here, and then read
        /// back from the view model into the field.
        /// </summary>
        private void SaveProxyIpAddress()
        {
            this._preferencesViewModel.IpAddress = this._proxyPreferencesTabView.ProxyServerAddressInputField.StringValue;
            this._proxyPreferencesTabView.ProxyServerAddressInputField.StringValue = this._preferencesViewModel.IpAddress;
        }

        /// <summary>
        /// Digits that int.TryParse accepts become the port, for example "8080" gives 8080. Empty
        /// or overflowing text becomes null, and the field is emptied.
        /// </summary>
        private void SaveProxyPortNumber()
        {
            string stringValue = this._proxyPreferencesTabView.ProxyServerPortInputField.StringValue;
            int result;
            if (int.TryParse(stringValue, out result))
                this.SetPortNumber(new int?(result));
            else
                this.SetPortNumber(new int?());
        }

        /// <summary>
        /// Stores the port, then shows the view model's value back in the field so the field
        /// matches what was kept; null shows as empty.
        /// </summary>
        private void SetPortNumber(int? portNumber)
        {
            this._preferencesViewModel.PortNumber = portNumber;
            this._proxyPreferencesTabView.ProxyServerPortInputField.StringValue = this._preferencesViewModel.PortNumber?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The scope is disposed before any view, so no subscription can run against a disposed
        /// control. The null-conditional covers a View that is already gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._scope.Dispose();
                this.View?.Dispose();
                this._generalPreferencesTabView.Dispose();
                this._bandwidthPreferencesTabView.Dispose();
                this._backupPreferencesTabView.Dispose();
                this._syncPreferencesTabView.Dispose();
                this._proxyPreferencesTabView.Dispose();
            }
            base.Dispose(disposing);
        }

        public PreferencesView View
        {
            // Casts the base view set in the constructor. Any other view type assigned to
            // base.View would make this throw InvalidCastException.
            get => (PreferencesView) base.View;
        }

        /// <summary>
        /// Exposes the same view model instance given to the constructor.
        /// </summary>
        public PreferencesViewModel ViewModel => this._preferencesViewModel;
    }
}
