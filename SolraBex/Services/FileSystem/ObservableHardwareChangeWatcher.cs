/*
 * Turns macOS volume mount and unmount notifications from NSWorkspace into two Rx streams. The
 * constructor creates both subjects and then registers one workspace observer for each kind of
 * event. A mount event is enriched with the drive service's current details and its config-file
 * details before it is pushed to DeviceArrival. An unmount event carries only the volume path to
 * DeviceRemoval. Publishing and observer teardown share one lock, and the handlers skip a subject
 * that is already disposed. Dispose unregisters both observers before disposing the subjects.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// https://developer.apple.com/documentation/appkit/nsworkspace/1529350-didmountnotification?language=objc
    /// </summary>
    public class ObservableHardwareChangeWatcher : IObservableHardwareChangeWatcher, IDisposable
    {
        readonly IExternalDriveService _driveService;
        readonly ILogger _logger;

        bool _isDisposed;
        /// <summary>
        /// Registration tokens returned by NSWorkspace; Dispose removes them from the notification
        /// center and then nulls them.
        /// </summary>
        NSObject _arrivalObserver;
        NSObject _removalObserver;
        /// <summary>
        /// Serialises publishing in the notification handlers with observer teardown in Dispose.
        /// </summary>
        object _observerLock;
        /// <summary>
        /// Plain subjects give no replay: a subscriber sees only events raised after it subscribes.
        /// </summary>
        readonly System.Reactive.Subjects.Subject<ObservableHardwareChangeWatcherArgs> _arrivalSubject;
        readonly System.Reactive.Subjects.Subject<ObservableHardwareChangeWatcherArgs> _removalSubject;

        /// <inheritdoc/> 
        public IObservable<ObservableHardwareChangeWatcherArgs> DeviceArrival => _arrivalSubject;

        /// <inheritdoc/> 
        public IObservable<ObservableHardwareChangeWatcherArgs> DeviceRemoval => _removalSubject;

        public ObservableHardwareChangeWatcher(IExternalDriveService driveService, ILogger logger)
        {
            if (driveService == null)
            {
                throw new ArgumentNullException(nameof(driveService), "[NullGuard] driveService is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }

            _driveService = driveService;
            _logger = logger;

            // Subjects are created before the observers are registered, so a handler never finds
            // them unset.
            _arrivalSubject = new System.Reactive.Subjects.Subject<ObservableHardwareChangeWatcherArgs>();
            _removalSubject = new System.Reactive.Subjects.Subject<ObservableHardwareChangeWatcherArgs>();
            _arrivalObserver = NSWorkspace.Notifications.ObserveDidMount((sender, e) => NotifyDriveArrival(e));
            _removalObserver = NSWorkspace.Notifications.ObserveDidUnmount((sender, e) => NotifyDriveRemoval(e));
            _observerLock = new object();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">A value indicating whether to free managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false, the method returns at once and nothing is released.
            if (!disposing)
            {
                return;
            }

            // A repeated Dispose call does nothing.
            if (_isDisposed == true)
            {
                return;
            }

            _isDisposed = true;

            lock (_observerLock)
            {
                if (_arrivalObserver != null)
                {
                    // The token is removed from the shared workspace's notification center and
                    // then disposed. Nulling it keeps the teardown from running twice.
                    NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObserver(_arrivalObserver);
                    _arrivalObserver.Dispose();
                    _arrivalObserver = null;
                }

                if (_removalObserver != null)
                {
                    NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObserver(_removalObserver);
                    _removalObserver.Dispose();
                    _removalObserver = null;
                }
            }
            // Disposing a subject does not send OnCompleted to its subscribers. A later OnNext
            // would throw ObjectDisposedException, which is why the handlers check IsDisposed.
            _arrivalSubject?.Dispose();
            _removalSubject?.Dispose();
        }

        /*
            A notification whose object is the NSWorkspace object and whose userInfo dictionary includes the path to the new volume’s main directory for the NSWorkspaceVolumeURLKey.
            The sender is the volume’s NSDiskArbitration/DADisk object.
        */
        void NotifyDriveArrival(NSWorkspaceMountEventArgs e)
        {
            var urlPointer = e.VolumeUrl;
            // Without a volume URL there is no path to look up, so the mount is dropped with only
            // a debug log.
            if (urlPointer == null)
            {
                _logger.Debug("Event did not contain volume URL");
                return;
            }

            var path = urlPointer.Path;
            var newDetails = _driveService.GetDetails(path);
            // Null means the service could not describe the new volume, and nothing is published
            // for it.
            if (newDetails == null)
            {
                _logger.Debug("Could not get drive details for {volumeUrl}, {path}", urlPointer, path);
                return;
            }

            // OldDetails is read from the service's config-file record for the same path, so
            // subscribers can compare it with the freshly read NewDetails.
            var args = new ObservableHardwareChangeWatcherArgs
            {
                NewDetails = newDetails,
                OldDetails = _driveService.GetConfigFileDriveDetails(path),
                Path = path
            };

            lock (_observerLock)
            {
                // The IsDisposed check runs under the lock so that OnNext is not called on a
                // subject that Dispose has already torn down.
                if (_arrivalSubject != null && !_arrivalSubject.IsDisposed)
                {
                    _arrivalSubject.OnNext(args);
                }
            }
        }

        /*
            A notification whose object is the NSWorkspace object and whose userInfo dictionary includes the main directory URL of the NSWorkspaceVolumeURLKey.
            The sender is the volume’s NSDiskArbitration/DADisk object.
        */
        void NotifyDriveRemoval(NSWorkspaceMountEventArgs e)
        {
            lock (_observerLock)
            {
                if (_removalSubject != null && !_removalSubject.IsDisposed)
                {
                    // Removal publishes only the path. No drive details are looked up, so
                    // NewDetails and OldDetails stay at their defaults.
                    _removalSubject.OnNext(new ObservableHardwareChangeWatcherArgs()
                    {
                        Path = e.VolumeUrl.Path
                    });
                }
            }
        }
    }
}
