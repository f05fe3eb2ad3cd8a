/*
 * Holds the state and commands behind the auto-connect prompt for a connected drive. Start either
 * launches a one-time media import in the background or publishes an intent to open backup
 * configuration for the drive, and then closes. Don't ask again turns off auto-connect in customer
 * settings and then closes. Close calls the onClose action passed in by the creator.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectWindowViewModel : ReactiveLiteObject
    {
        public const string EventTag = "AutoConnect";

        private readonly DriveDetails _driveDetails;
        private readonly ICustomerSettings _customerSettings;
        private readonly IEnumerationService _enumerationService;
        private readonly IEventService _eventService;
        private bool _isOneTimeBackup;

        [NullGuard.ValidateNotNull]
        public AutoConnectWindowViewModel(
            DriveDetails driveDetails,
            ICustomerSettings customerSettings,
            IEnumerationService enumerationService,
            IEventService eventService,
            Action onClose)
        {
            _driveDetails = driveDetails;
            _customerSettings = customerSettings;
            _enumerationService = enumerationService;
            _eventService = eventService;
            // FriendlyName is preferred; when it is null, VolumeLabel is used instead, and that
            // may also be null.
            DeviceName = driveDetails.FriendlyName ?? driveDetails.VolumeLabel;

            CloseCommand = new DelegateCommand(_ => onClose());
            DontAskAgainCommand = new DelegateCommand(OnDontAskAgain);
            StartCommand = new DelegateCommand(OnStart);
        }

        public string DeviceName { get; }

        public ICommand CloseCommand { get; }

        public ICommand DontAskAgainCommand { get; }

        public ICommand StartCommand { get; }

        public bool IsOneTimeBackup
        {
            get => _isOneTimeBackup;
            set => this.RaiseAndSetIfChanged(ref _isOneTimeBackup, value);
        }

        private void OnDontAskAgain(object param)
        {
            App.AddBusinessMetric(BusinessMetrics.AutoConnectDontAskAgain, 1);
            _customerSettings.EnableAutoConnect = false;
            // Closing goes through CloseCommand, so both Start and Don't ask again end in the same
            // onClose action.
            CloseCommand.Execute(param);
        }

        private void OnStart(object param)
        {
            // GetFullPath turns the volume into an absolute path, which serves both as the import
            // source and as the fixed backup source.
            var sourcePath = Path.GetFullPath(_driveDetails.Volume);

            // The Task.Run and ContinueWith chain is not awaited, so CloseCommand below runs at
            // once. A failed import is only logged from the continuation, with the source path,
            // and never reaches the caller.
            if (IsOneTimeBackup)
            {
                // To not cause any potential delays to the user, we will fire and forget the media import and signaling the close command.
                Task.Run(() => _enumerationService.OneTimeMediaImport(LinqExtensions.FromSingle(sourcePath)))
                    .ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            App.Logger.Error(t.Exception, $"One time media-import failed for path: {sourcePath}");
                        }
                    });
            }
            else
            {
                // The source is locked to this drive while the destination may be changed, and the
                // mode is set to AutoConnect.
                var parameters = new BackupConfigurationParams(new ScheduledBackupItem(sourcePath))
                {
                    BackupConfigurationMode = BackupConfigurationMode.AutoConnect,
                    CanChangeSource = false,
                    CanChangeDestination = true
                };
                _eventService.Publish(new Intents.ShowBackupConfigurationWindowIntent(parameters));
            }

            CloseCommand.Execute(param);
        }
    }
}
