/*
 * Shows or hides the app's Dock icon as windows open and close. It listens on the shared event
 * stream for WindowOpenEvent and WindowCloseEvent, and both subscriptions are held in _scope until
 * Dispose. The icon is hidden only when none of the given window services reports IsOpen. Policy
 * changes are dispatched to the main queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using NullGuard;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using CoreFoundation;
using AppKit;

namespace Amazon.CloudDrive.UI
{
    public class WindowManagerEvent : ICloudDriveEvent { }
    public class WindowOpenEvent : WindowManagerEvent { }
    public class WindowCloseEvent : WindowManagerEvent { }

    public class WindowManager : IWindowManager, IDisposable
    {
        private readonly IReadOnlyCollection<IWindowServiceBase> _windowServices;
        private readonly CompositeDisposable _scope;

        public WindowManager([NullGuard(ValidationFlags.Arguments)] IReadOnlyCollection<IWindowServiceBase> windowServices, [NullGuard(ValidationFlags.Arguments)] IObservable<ICloudDriveEvent> events)
        {
            _scope = new CompositeDisposable();
            _windowServices = windowServices;

            events.OfType<WindowCloseEvent>().Subscribe(x =>
            {
                HideDockIcon();
            }).WithScope(_scope);

            events.OfType<WindowOpenEvent>().Subscribe(x =>
            {
                ShowDockIcon();
            }).WithScope(_scope);
        }

        public void CloseAll()
        {
            _windowServices.ToList().ForEach(w => w.Close());
            HideDockIcon();
        }

        /// <summary>
        /// The Regular activation policy puts the app in the Dock. Activating it brings the new
        /// window forward even when another app is frontmost.
        /// </summary>
        public void ShowDockIcon()
        {
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            });
        }

        /// <summary>
        /// The Accessory policy removes the Dock icon. The open-window check runs on the calling
        /// thread, before the dispatched change.
        /// </summary>
        public void HideDockIcon()
        {
            if (!IsAnyWindowOpen)
            {
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Accessory;
                });
            }
        }

        public void Dispose()
        {
            _scope.Dispose();
        }

        public bool IsAnyWindowOpen => _windowServices.Any(w => w.IsOpen);
    }
}
