/*
 * Drives one "this day" notification cell, which steps through the notification's photos one at a
 * time, each labelled with its year. GetNextState moves a wrapping index, loads the photo through
 * a cache keyed by year, and fills a single reused state object that the cell renders. After the
 * welcome text fades, a timer steps forward automatically unless every photo is from one year.
 * Next, previous, arrow keys and opening the day all dispose that timer, so any user action ends
 * the auto-cycle for good. Subscriptions, the timer, the cell and the cached images are released
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using AppKit;
using CoreGraphics;
using Splat;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class ThisDayCellViewController : NSViewController
    {
        private readonly TickTockTimer _viewAutoUpdateTimer;

        /// <summary>
        /// Keyed by photo year rather than index. The cache owns the images and disposes them in
        /// ClearCache.
        /// </summary>
        private readonly IDictionary<int, NSImage> _thisDayPhotosCache;

        private readonly ThisDayNotification _thisDayNotification;

        private readonly ExecuteNotificationIntentCommand _executeNotificationIntentCommand;

        private CompositeDisposable _scope;

        /// <summary>
        /// Inclusive index bounds of PhotoMetadatas, fixed at construction. SafeGetIndex wraps
        /// around within them.
        /// </summary>
        private readonly int _low;
        private readonly int _high;
        /// <summary>
        /// Starts at -1 so that the first forward step lands on index 0.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Flag for Interlock. It keeps KeyDown from handling a second key while one is still being
        /// processed.
        /// </summary>
        private long _keyInputLock;

        /// <summary>
        /// Resolved once from the Splat locator, when the type is first used.
        /// </summary>
        private static readonly IAppSettings AppSettings = Locator.Current.GetService<IAppSettings>();

        /// <summary>
        /// A single instance is created lazily and then mutated on every step, so LoadState always
        /// receives the same object.
        /// </summary>
        private ThisDayCellViewState _currentState;

        public ThisDayCellViewController(ThisDayNotification thisDayNotification, ExecuteNotificationIntentCommand executeNotificationIntentCommand)
        {
            if (thisDayNotification == null)
            {
                throw new ArgumentNullException(nameof(thisDayNotification), "[NullGuard] thisDayNotification is null.");
            }
            if (executeNotificationIntentCommand == null)
            {
                throw new ArgumentNullException(nameof(executeNotificationIntentCommand), "[NullGuard] executeNotificationIntentCommand is null.");
            }
            _currentIndex = -1;
            // Guarantees at least one photo, so _high is at least 0 and index 0 is always valid.
            Require.HasOneOrMoreItems(thisDayNotification.ThisDayInfo.PhotoMetadatas, "Cannot create a thisday notification cell without photos");
            _viewAutoUpdateTimer = new TickTockTimer();
            _thisDayNotification = thisDayNotification;
            _executeNotificationIntentCommand = executeNotificationIntentCommand;
            _thisDayPhotosCache = new Dictionary<int, NSImage>();
            _low = 0;
            _high = _thisDayNotification.ThisDayInfo.PhotoMetadatas.Count - 1;

            base.View = new ThisDayCell { Identifier = nameof(ThisDayCell) };
            // Stores the cell through the typed View property, which hides NSViewController.View.
            View = base.View as ThisDayCell;

            Initialize();
        }

        private void Initialize()
        {
            Identifier = nameof(ThisDayCellViewController);
            ClearCache();
            WireEvents();
            // NavOrigin.None shows the first photo without recording a business metric.
            View?.LoadState(GetNextState(NavDirection.Forward, NavOrigin.None));
            // Runs on the thread pool. Each UI change inside is marshalled back with
            // InvokeOnMainThread.
            Task.Run(AutoUpdateView);
        }

        private async Task AutoUpdateView()
        {
            InvokeOnMainThread(() => View?.ToggleWecomeView(true, _thisDayNotification));
            // ConfigureAwait(false) lets the continuation resume off the main thread, which is why
            // the next view call is marshalled again.
            await Task.Delay(TimeSpan.FromSeconds(AppSettings.ThisDayNotificationWelcomeTextFadeTimeInSeconds)).ConfigureAwait(false);
            InvokeOnMainThread(() => View?.ToggleWecomeView(false, null));

            // When every photo is from one year, there is nothing to cycle through, so the timer
            // is disposed instead of started.
            if (_thisDayNotification.ThisDayInfo.StartYear == _thisDayNotification.ThisDayInfo.EndYear)
            {
                _viewAutoUpdateTimer?.Dispose();
            }
            else
            {
                // Each tick posts a forward step with the AutoCycle origin to the main thread. The
                // interval is supplied as a delegate that reads the scroll-time app setting.
                _viewAutoUpdateTimer?.TickEvery(() => TimeSpan.FromSeconds(AppSettings.ThisDayNotificationScrollTimeInSeconds),
                    _ => InvokeOnMainThread(() => View?.LoadState(GetNextState(NavDirection.Forward, NavOrigin.AutoCycle))));
            }
        }

        private void ClearCache()
        {
            if (_thisDayPhotosCache == null)
            {
                return;
            }

            foreach (var image in _thisDayPhotosCache.Values)
            {
                image.Dispose();
            }

            _thisDayPhotosCache.Clear();
        }

        private NSImage LoadImage(PhotoNodeMetadata photoNodeMetadata)
        {
            // Example: two photos with the same Year share the image loaded first, because the
            // lookup uses only the year.
            if (!_thisDayPhotosCache.TryGetValue(photoNodeMetadata.Year, out var image))
            {
                image = new NSImage(photoNodeMetadata.ThumbnailPath);
                _thisDayPhotosCache[photoNodeMetadata.Year] = image;
            }

            return image;
        }

        /// <summary>
        /// Moves the index in the given direction, then fills in the neighbouring years. Example
        /// with three photos and current index 2: Forward gives SafeGetIndex(3) = 0, previous =
        /// SafeGetIndex(-1) = 2 and next = 1. With one photo, all three indices are 0.
        /// </summary>
        private ThisDayCellViewState GetNextState(NavDirection navDirection, NavOrigin origin)
        {
            _currentState = _currentState ?? new ThisDayCellViewState();

            switch (navDirection)
            {
                case NavDirection.Forward:
                    _currentIndex = SafeGetIndex(_currentIndex + 1);

                    if (origin != NavOrigin.None)
                    {
                        // The metric name joins the origin with the direction, for example
                        // "KeyboardCycleYearForward".
                        App.AddBusinessMetric(BusinessMetrics.ThisDay, 1, $"{origin}YearForward", "StatusPopup");
                    }
                    break;

                case NavDirection.Backward:
                    _currentIndex = SafeGetIndex(_currentIndex - 1);

                    if (origin != NavOrigin.None)
                    {
                        App.AddBusinessMetric(BusinessMetrics.ThisDay, 1, $"{origin}YearBackward", "StatusPopup");
                    }
                    break;
            }

            var previousIndex = SafeGetIndex(_currentIndex - 1);
            var nextIndex = SafeGetIndex(_currentIndex + 1);

            var photoMetadata = _thisDayNotification.ThisDayInfo.PhotoMetadatas[_currentIndex];
            _currentState.Direction = navDirection;
            _currentState.Photo = LoadImage(photoMetadata);
            _currentState.CurrentYear = photoMetadata.Year;
            _currentState.PreviousYear = _thisDayNotification.ThisDayInfo.PhotoMetadatas[previousIndex].Year;
            _currentState.NextYear = _thisDayNotification.ThisDayInfo.PhotoMetadatas[nextIndex].Year;

            return _currentState;
        }

        /// <summary>
        /// Handles only values one step outside the range, which are the only values callers pass.
        /// With _high = 4, 5 becomes 0 and -1 becomes 4.
        /// </summary>
        private int SafeGetIndex(int proposedIndex)
        {
            if (proposedIndex < _low)
            {
                return _high;
            }
            if (proposedIndex > _high)
            {
                return _low;
            }
            return proposedIndex;
        }

        private void WireEvents()
        {
            _scope?.Dispose();
            // Any earlier subscriptions are disposed first, so calling this again does not
            // double-subscribe.
            _scope = new CompositeDisposable();

            // The Where filters drop clicks while the cell suppresses navigation.
            View?.OnNext.Where(_ => View?.SuppressNavigation == false).Subscribe(_ => GoForward(NavOrigin.Cycle)).WithScope(_scope);
            View?.OnPrevious.Where(_ => View?.SuppressNavigation == false).Subscribe(_ => GoBackward(NavOrigin.Cycle)).WithScope(_scope);
            View?.OnOpenThisDay.Where(_ => View?.SuppressNavigation == false).Subscribe(_ =>
            {
                _viewAutoUpdateTimer?.Dispose();
                // Opens the drive window on the year currently shown.
                App.EventService.Publish(new ShowDriveWindowIntent(Screen.ThisDay, DriveWindowLaunchSource.FromStatusPopup, TransferItemFilter.All, _currentState.CurrentYear));
            }).WithScope(_scope);

        }

        public override void KeyDown(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");
            }
            try
            {
                // Returns early while navigation is suppressed, or when another key event holds
                // the lock.
                if (View?.SuppressNavigation == true || !Interlock.TryLock(ref _keyInputLock))
                {
                    return;
                }

                // Only the left and right arrows act. Other key codes fall through the switch.
                var key = (NSKey)(long)theEvent.KeyCode;

                switch (key)
                {
                    case NSKey.LeftArrow:
                        GoBackward(NavOrigin.KeyboardCycle);
                        break;
                    case NSKey.RightArrow:
                        GoForward(NavOrigin.KeyboardCycle);
                        break;
                }
            }
            finally
            {
                Interlock.Unlock(ref _keyInputLock);
            }
        }

        /// <summary>
        /// Making the cell first responder is what routes key events to KeyDown.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // This is needed so that we can respond to key input
            View?.Window?.MakeFirstResponder(View);
        }

        private void GoForward(NavOrigin origin)
        {
            // Any manual step stops the auto-cycle permanently.
            _viewAutoUpdateTimer?.Dispose();
            View?.LoadState(GetNextState(NavDirection.Forward, origin));
        }

        private void GoBackward(NavOrigin origin)
        {
            _viewAutoUpdateTimer?.Dispose();
            View?.LoadState(GetNextState(NavDirection.Backward, origin));
        }

        public ThisDayCell View { get; private set; }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed first, so no tick can load state into a view that is being
            // torn down.
            _viewAutoUpdateTimer?.Dispose();
            _scope?.Dispose();
            _scope = null;

            View?.Dispose();
            View = null;

            ClearCache();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Snapshot handed to the cell's LoadState. Direction tells the view which way the step went.
    /// </summary>
    public sealed class ThisDayCellViewState
    {
        public NavDirection Direction { get; set; }
        public NSImage Photo { get; set; }
        public int PreviousYear { get; set; }
        public int CurrentYear { get; set; }
        public int NextYear { get; set; }
    }
}
