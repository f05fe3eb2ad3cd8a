/*
 * Shows the scheduled-backup configuration window as a sheet on the drive window, using the async
 * window service base class. On each show, the view model is created once through the late-bound
 * factory and then loads the given parameters in the background. The view controller and window
 * are built only on the first show and reused after that. The service registers for the window's
 * will-close notification before the sheet begins. The close handler removes that observer, ends
 * the sheet on its parent and then passes control to the base handler.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using AppKit;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Foundation;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView
{
    public class BackupConfigurationWindowService : AsyncWindowServiceBase<BackupConfigurationParams, BackupConfigurationViewModel>, IBackupConfigurationWindowService
    {
        private readonly LateBound<BackupConfigurationViewModel> _backupConfigurationViewModel;
        private readonly IAllowedScheduleFolderStrategy _allowedFolderStrategy;
        private readonly IDriveWindowController _driveWindowController;
        private NSObject _windowCloseObserver;

        public BackupConfigurationWindowService(
            IDriveWindowController driveWindowController,
            IDialogService dialogService,
            IEventService eventService,
            LateBound<BackupConfigurationViewModel> backupConfigurationViewModel,
            IAllowedScheduleFolderStrategy allowedFolderStrategy) : base(dialogService, eventService)
        {
            _driveWindowController = driveWindowController ?? throw new ArgumentNullException(nameof(driveWindowController));
            // These two are only forwarded to the base constructor, so the null checks run after
            // the base call has already received them.
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            _backupConfigurationViewModel = backupConfigurationViewModel ?? throw new ArgumentNullException(nameof(backupConfigurationViewModel));
            _allowedFolderStrategy = allowedFolderStrategy ?? throw new ArgumentNullException(nameof(allowedFolderStrategy));
        }

        protected override string EventTag => "BackupConfig";

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void InternalShow(BackupConfigurationParams param)
        {
            // The view model is created on the first show and kept afterwards, so each reopen
            // reloads the same instance with new parameters.
            ViewModel = ViewModel ?? _backupConfigurationViewModel.Invoke();
            // The load task goes to InBackground and is not awaited here, so the sheet begins
            // without waiting for the configuration to load.
            ViewModel.LoadConfiguration(param).InBackground();

            // Both controllers are created together, once; later shows reuse the same window and
            // content view.
            if (WindowController == null && ViewController == null)
            {
                ViewController = new BackupConfigurationViewController(ViewModel, DialogService, _allowedFolderStrategy);
                WindowController = new NSWindowController
                {
                    Window = new NSWindow
                    {
                        ContentView = ViewController.View,
                        StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                        PreventsApplicationTerminationWhenModal = false
                    }
                };
            }

            App.AddHealthMetric(HealthMetrics.WindowOpened.BackupConfig);

            // The observer is limited to this window, and its token is kept so the close handler
            // can remove it; a new one is registered on every show.
            _windowCloseObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);
            // Attaches the window as a sheet on the drive window instead of opening it as a
            // standalone window.
            _driveWindowController.BeginSheet(WindowController.Window);
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            // The notification is disposed after being handed to the base handler below.
            if (_windowCloseObserver != null)
            {
                // Removing the observer here is why each show must register a new one.
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseObserver);
                _windowCloseObserver = null;
            }

            // Ends the sheet on the parent it was attached to; if the window has no sheet parent,
            // the null chain stops and nothing is ended.
            WindowController?.Window?.SheetParent?.EndSheet(WindowController?.Window);

            base.OnWindowCloseHandler(notification);
            notification?.Dispose();
        }
    }
}
