/*
 * Turns a show request into a published WindowOpenEvent, an open-window metric and a queued
 * main-thread call to the subclass's InternalShow. The async variant also lets callers await the
 * window's closing: ShowDialog hands out a task that OnWindowCloseHandler completes and clears
 * under the same lock, before the core cleanup runs. Whether a dialog counts as open depends on
 * both WindowController and ViewController being non-null.
 */
using System.Threading.Tasks;
using NullGuard;
using Amazon.CloudDrive.Diagnostics;
using Serilog.Events;

namespace Amazon.CloudDrive.UI
{
    public abstract class WindowServiceBase<TModel> : WindowServiceCore<TModel>, IWindowService where TModel : ReactiveLiteObject
    {
        protected WindowServiceBase(IDialogService dialogService, Services.IEventService eventService) : base(dialogService, eventService)
        { }

        protected abstract void InternalShow();

        /// <summary>
        /// Publishes first so the dock icon appears. Startup windows are not counted in the
        /// metrics.
        /// </summary>
        public void Show()
        {
            EventService.Publish(new WindowOpenEvent());

            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag, null, null, LogEventLevel.Information);
            }
            // InternalShow is queued, so Show returns before the window exists.
            BeginInvokeOnMainThread(InternalShow);
        }
    }

    public abstract class AsyncWindowServiceBase<TParam, TModel> : WindowServiceCore<TModel>, IAsyncWindowService<TParam> where TModel : ReactiveLiteObject
    {
        private readonly object _dialogLock = new object();
        /// <summary>
        /// Null while no ShowDialog caller is waiting, and only set or cleared under _dialogLock.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        protected AsyncWindowServiceBase(IDialogService dialogService, Services.IEventService eventService) : base(dialogService, eventService)
        { }

        protected abstract void InternalShow([NullGuard(ValidationFlags.Arguments)] TParam param);

        public void Show([NullGuard(ValidationFlags.Arguments)] TParam param)
        {
            EventService.Publish(new WindowOpenEvent());
            BeginInvokeOnMainThread(() => InternalShow(param));
            // Virtual so subclasses can change what is recorded for a given param.
            RecordBusinessMetrics(param);
        }

        /// <summary>
        /// A second call while a window is open returns the pending task instead of opening another
        /// window. The lock pairs with the close handler.
        /// </summary>
        public Task ShowDialog([NullGuard(ValidationFlags.Arguments)] TParam param)
        {
            lock (_dialogLock)
            {
                if (WindowController != null && ViewController != null)
                {
                    if (_tcs == null)
                    {
                        // A window opened with Show has no task yet, so one is created here and
                        // completed when that window closes.
                        _tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    }
                    return _tcs.Task;
                }
                // RunContinuationsAsynchronously stops awaiting code from running inside the close
                // handler while the lock is held.
                _tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Show(param);
                return _tcs.Task;
            }
        }

        protected virtual void RecordBusinessMetrics(TParam param)
        {
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag, null, null, LogEventLevel.Information);
            }
        }

        protected override void OnWindowCloseHandler(Foundation.NSNotification notification)
        {
            lock (_dialogLock)
            {
                // Completes any waiting ShowDialog. The handler also runs for windows opened with
                // Show, where the task is null.
                _tcs?.SetResult(true);
                _tcs = null;
                // Cleanup runs inside the lock, so a ShowDialog racing the close waits until the
                // controllers are cleared and then opens a new window.
                base.OnWindowCloseHandler(notification);
            }
        }
    }
}
