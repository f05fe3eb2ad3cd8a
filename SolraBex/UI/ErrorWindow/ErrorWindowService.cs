/*
 * Opens one error window per window id, reusing an already open window for the same id and
 * bringing it to the front. On first show it builds a view model from the injected streams and
 * services, resolving the late-bound dependencies at that point. It wraps the view model in a view
 * controller and a themed window and registers for that window's close notification. When a window
 * closes, it removes the observer, disposes the controller and its content, drops the entry and
 * publishes a close event and metric. IsOpen stays true while any window is still tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using AppKit;
using Serilog.Events;
using Foundation;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.AutoFixError;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;
using Environment = System.Environment;


namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class ErrorWindowService : AsyncWindowServiceBase<string, ErrorWindowViewModel>, IBackupErrorWindowService
    {
        /// <summary>
        /// Keyed by window id; an entry exists from a window's first show until its close
        /// notification fires, and IsOpen reads this dictionary.
        /// </summary>
        private readonly IDictionary<string, NSWindowController> _errorWindows;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IObservable<IPerformanceEvent> _performanceEvents;
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly ISchedulers _schedulers;
        private readonly IBindingOperations _bindingOperations;
        /// <summary>
        /// Late-bound dependencies are stored unresolved and invoked only when a new window is
        /// created.
        /// </summary>
        private readonly LateBound<IAutoFixErrorService> _autoFixErrorService;
        private readonly IEventService _eventService;
        private readonly LateBound<IManualUploadDatabase> _db;
        private readonly LateBound<ISchedulesManager> _schedulesManager;
        private readonly LateBound<IPartCoordinator> _partCoordinator;

        protected override string EventTag => "ErrorWindow";

        public ErrorWindowService(LateBound<ISchedulesManager> schedulesManager, LateBound<IManualUploadDatabase> db,
                                  IObservable<ICloudDriveEvent> events, IObservable<IPerformanceEvent> performanceEvents,
                                  IObservable<ITransferEvent> transferEvents, ISchedulers schedulers,
                                  IBindingOperations bindingOperations, IEventService eventService,
                                  LateBound<IAutoFixErrorService> autoFixErrorService, IDialogService dialogService,
                                  LateBound<IPartCoordinator> partCoordinator)
            : base(dialogService,eventService)
        {
            Guard.NotNull(schedulesManager, nameof(schedulesManager))
                     .NotNull(db, nameof(db))
                     .NotNull(events, nameof(events))
                     .NotNull(performanceEvents, nameof(performanceEvents))
                     .NotNull(transferEvents, nameof(transferEvents))
                     .NotNull(schedulers, nameof(schedulers))
                     .NotNull(bindingOperations, nameof(bindingOperations))
                     .NotNull(eventService, nameof(eventService))
                     .NotNull(autoFixErrorService, nameof(autoFixErrorService))
                     .NotNull(dialogService, nameof(dialogService))
                     .NotNull(partCoordinator, nameof(partCoordinator));

            _db = db;
            _events = events;
            _performanceEvents = performanceEvents;
            _transferEvents = transferEvents;
            _schedulers = schedulers;
            _bindingOperations = bindingOperations;
            _eventService = eventService;
            _autoFixErrorService = autoFixErrorService;
            _schedulesManager = schedulesManager;
            _errorWindows = new Dictionary<string, NSWindowController>();
            _partCoordinator = partCoordinator;
        }

        protected override void InternalShow(string windowId)
        {
            // TryGetValue leaves windowController null for an unknown id, which leads into the
            // create branch.
            _errorWindows.TryGetValue(windowId, out var windowController);
            if (windowController == null)
            {
                // Each new window gets its own view model, created with that window id.
                var viewModel      = new ErrorWindowViewModel(_db.Invoke(),
                                                              _events,
                                                              _performanceEvents,
                                                              _transferEvents,
                                                              _schedulers,
                                                              _bindingOperations,
                                                              _eventService,
                                                              _schedulesManager.Invoke(),
                                                              _autoFixErrorService.Invoke(),
                                                              _partCoordinator.Invoke(),
                                                              windowId);
                var viewController = new ErrorViewController(viewModel);
                windowController = new DriveThemedWindowController
                    {
                        Title                  = viewModel.Title,
                        TitleColor             = NSColor.White,
                        WindowBackgroundColor  = UIExtensions.WindowChromeColor,
                        ContentViewController  = viewController,
                        WindowStyle            = NSWindowStyle.Titled | NSWindowStyle.Closable,
                        WindowFrame            = new CGRect(0,0, 600, 400)
                    };
                
                windowController.Window.Center();
                // The observer is limited to this window object, so only this window's closing
                // triggers cleanup for this id.
                NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                                                               o => OnWindowClosed(o, windowId),
                                                               windowController.Window);
                
                // The lookup above found nothing for this id, so Add does not meet an existing key
                // here.
                _errorWindows.Add(windowId, windowController);
                
                App.AddHealthMetricWithPivot(HealthMetrics.WindowOpened.ErrorWindow,
                                             Pivots.TransferMode.Backup);
            }

            // Runs for new and existing windows alike; OrderFrontRegardless brings the window
            // forward even when the app is not active.
            windowController.Window.OrderFrontRegardless();
            windowController.Window.MakeKeyWindow();
        }
        
        /// <summary>
        /// Cleans up everything tied to windowId as its window closes, so a later show with the
        /// same id builds a new window.
        /// </summary>
        private void OnWindowClosed(NSNotification notification, string windowId)
        {
            notification?.Dispose();

            _errorWindows.TryGetValue(windowId, out var windowController);
            if (windowController?.Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(windowController.Window);
            }
            // The content controller is disposed first, which disposes its subscriptions and view,
            // and the window controller after it.
            windowController?.ContentViewController?.Dispose();
            windowController?.Dispose();

            // Removing the entry lets IsOpen become false once no windows remain.
            _errorWindows.Remove(windowId);

            EventService.Publish(new WindowCloseEvent());
            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1,EventTag);
        }

        /// <summary>
        /// True when at least one window id is tracked, whichever ids those are.
        /// </summary>
        public override bool IsOpen => _errorWindows != null && _errorWindows.Keys.Any();

        protected override void InternalClose()
        {
            WindowController?.Close();
        }
    }
}
