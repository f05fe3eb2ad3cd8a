/*
 * Base class for services that own one window together with its controller, view controller and
 * view model. Close runs the subclass's InternalClose on the main thread. The window close handler
 * tears everything down, publishes WindowCloseEvent and records a close metric. IsOpen reports
 * whether a window controller is held.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AppKit;

using NullGuard;

using Foundation;

using JetBrains.Annotations;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.UI
{
    public abstract class WindowServiceCore<TModel> : NSObject where TModel : ReactiveLiteObject
    {
        protected const string StartupTag = "Startup";

        protected readonly IDialogService DialogService;
        protected NSWindowController WindowController;
        protected NSViewController ViewController;
        protected TModel ViewModel;
        protected Services.IEventService EventService;

        protected abstract string EventTag { get; }

        protected WindowServiceCore(IDialogService dialogService, [NullGuard(ValidationFlags.Arguments)]Services.IEventService eventService)
        {
            DialogService = dialogService;
            EventService = eventService;
        }

        public void Close()
        {
            BeginInvokeOnMainThread(InternalClose);
        }

        /// <summary>
        /// The window controller is set to null before WindowCloseEvent is published. Listeners
        /// that check IsOpen, such as the Dock icon logic, therefore already see this window as
        /// closed.
        /// </summary>
        protected virtual void OnWindowCloseHandler(NSNotification notification)
        {
            ViewController?.Dispose();
            ViewController = null;
            ViewModel?.Dispose();
            ViewModel = null;
            WindowController?.Window?.Dispose();
            WindowController?.Dispose();
            WindowController = null;

            EventService.Publish(new WindowCloseEvent());

            // Windows tagged Startup still publish the close event but record no WindowClosed
            // metric.
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, EventTag, null, null, Serilog.Events.LogEventLevel.Information);
            }
        }

        public virtual bool IsOpen => WindowController != null;

        protected abstract void InternalClose();

        /// <summary>
        /// Each overload runs the callback with this service's dialog service and returns its
        /// result.
        /// </summary>
        public virtual Task<DialogResult> ShowModalDialog([NullGuard(ValidationFlags.Arguments)]Func<IDialogService, Task<DialogResult>> action) { return action(DialogService); }
        public virtual Task<bool> ShowModalDialog([NullGuard(ValidationFlags.Arguments)]Func<IDialogService, Task<bool>> action) { return action(DialogService); }
        [CanBeNull]
        public virtual IReadOnlyCollection<string> ShowModalDialog([NullGuard(ValidationFlags.Arguments)]Func<IDialogService, IReadOnlyCollection<string>> action)
        {
            return action(DialogService);
        }
    }
}
