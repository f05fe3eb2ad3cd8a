/*
 * Keeps the live set of popup notifications keyed by Id and announces their arrival and removal
 * through two Rx subjects. Publish runs a notification through ShouldIgnore and enforces
 * one-per-type where multiples are disallowed. It then stores the notification, updates the unread
 * and delighter counters in the customer settings, emits it, and starts an expiry timer when it
 * can auto-elapse. Every removal, whether by timer, type, predicate or direct call, goes through
 * Elapse. Elapse emits the elapsed notification, raises a read event once the set is empty, and
 * cancels and disposes that notification's timer. One lock object guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.StatusPopup;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    public sealed class PopupNotificationCenter : IPopupNotificationCenter, IDisposable
    {
        /// <summary>
        /// Emits each notification accepted by Publish, after it has been stored.
        /// </summary>
        private readonly Subject<INotification> _notificationPublished;
        /// <summary>
        /// Emits a notification once, at the moment Elapse actually removes it.
        /// </summary>
        private readonly Subject<INotification> _notificationElapsed;

        private readonly object _notificationLock;

        /// <summary>
        /// Live notifications by Id; publishing with an Id that is already present replaces the
        /// stored notification.
        /// </summary>
        private readonly IDictionary<Guid, INotification> _notifications;
        /// <summary>
        /// Timer cancellation sources by notification Id. An entry exists only for a notification
        /// published with CanAutoElapse true, and only until that notification elapses.
        /// </summary>
        private readonly IDictionary<Guid, CancellationTokenSource> _cancellations;
        private readonly IAppSettings _appSettings;
        private readonly ICustomerSettings _customerSettings;
        private readonly IEventService _eventService;
        private readonly IStatusPopupWindowService _statusPopupWindowService;

        public PopupNotificationCenter(
            IAppSettings appSettings,
            ICustomerSettings customerSettings,
            IEventService eventService,
            IStatusPopupWindowService statusPopupWindowService)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (statusPopupWindowService == null)
            {
                throw new ArgumentNullException(nameof(statusPopupWindowService));
            }

            _notificationPublished = new Subject<INotification>();
            _notificationElapsed = new Subject<INotification>();
            _notificationLock = new object();
            _notifications = new Dictionary<Guid, INotification>();
            _cancellations = new Dictionary<Guid, CancellationTokenSource>();
            _appSettings = appSettings;
            _customerSettings = customerSettings;
            _eventService = eventService;
            _statusPopupWindowService = statusPopupWindowService;

            // Starts the delighter tracking window on first run; ShouldIgnore measures its
            // seven-day window from this time.
            if (customerSettings.DelighterTrackingTime == null)
            {
                customerSettings.DelighterTrackingTime = DateTimeOffset.Now;
            }
        }

        public IObservable<INotification> NotificationPublished => _notificationPublished;
        public IObservable<INotification> NotificationElapsed => _notificationElapsed;

        public IEnumerable<INotification> Notifications => GetNotifications();

        public void Publish(INotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (ShouldIgnore(notification))
            {
                return;
            }

            // For single-instance types, an existing notification of the same type wins if it has
            // no expiration. An existing one with an expiration is elapsed and replaced by the new
            // one.
            if (!notification.AllowMultiple)
            {
                INotification existing;
                lock (_notificationLock)
                {
                    existing = _notifications.Values.FirstOrDefault(n => n.Type == notification.Type);
                }

                if (existing != null)
                {
                    if (!existing.Expiration.HasValue)
                    {
                        // Allow future notification(s) of same type after existing is elapsed
                        return;
                    }

                    Elapse(existing);
                }
            }

            lock (_notificationLock)
            {
                // Uses indexer assignment, so a repeated Id overwrites the stored entry instead of
                // throwing.
                _notifications[notification.Id] = notification;
            }

            if (notification.IsNew)
            {
                // Notifications not shown in the status popup, such as StoriesNotification, are
                // marked read at once and skip both the unread event and delighter counting.
                if (!notification.IsForStatusPopup)
                {
                    notification.IsNew = false;
                }
                else
                {
                    // An open popup means the user sees the notification now, so it is not counted
                    // as unread; otherwise a PopupNotificationUnreadEvent is raised.
                    if (_statusPopupWindowService.IsOpen)
                    {
                        notification.IsNew = false;
                    }
                    else
                    {
                        _eventService.Publish(new PopupNotificationUnreadEvent());
                    }

                    if (notification.IsDelighter)
                    {
                        var lastShownTime = _customerSettings.LastShownDelighterTime;
                        var now = DateTimeOffset.Now;

                        // The count grows only when no delighter was shown before or IsSameDay
                        // reports a different day. For example, a second delighter on the same day
                        // leaves the count unchanged but still refreshes LastShownDelighterTime.
                        if (lastShownTime == null || !lastShownTime.Value.IsSameDay(now))
                        {
                            _customerSettings.DelighterNotificationCount++;
                        }

                        _customerSettings.LastShownDelighterTime = now;
                    }
                }
            }

            // Subscribers are notified only after storage, so Notifications already contains the
            // notification during OnNext.
            _notificationPublished.OnNext(notification);

            if (notification.CanAutoElapse)
            {
                var expiration = notification.Expiration.Value;
                // The token source is stored before the delayed run starts so that Elapse can find
                // and cancel it. The returned task is passed to ObserveFaults rather than awaited.
                var cancellation = new CancellationTokenSource();

                lock (_notificationLock)
                {
                    _cancellations[notification.Id] = cancellation;
                }

                // When the expiration passes, the delayed run calls Elapse. An earlier elapse
                // cancels this token, and Elapse itself returns at once if the Id is already gone.
                DateTimeExtensions.DelayedRun(expiration, delegate { Elapse(notification); }, cancellation.Token).ObserveFaults();
            }
        }

        private bool ShouldIgnore([NotNull] INotification notification)
        {
            // Subtracting a null tracking time yields a null TimeSpan?, which skips the window
            // check.
            TimeSpan? sinceLastShown = DateTimeOffset.Now - _customerSettings.DelighterTrackingTime;
            if (sinceLastShown != null)
            {
                var sinceLastShownValue = sinceLastShown.Value;
                const int maxPeriod = 7;
                // Days is the whole-day component, so the window ends only at eight full days. For
                // example, after 7 days 23 hours Days is 7 and the checks continue.
                if (sinceLastShownValue.Days > maxPeriod)
                {
                    return false;
                }
            }

            // Once the count reaches the force-display threshold, nothing is ignored; with a
            // threshold of 3 and a count of 3, every notification passes.
            if (_customerSettings.DelighterNotificationCount >= _appSettings.DelighterNotificationForceDisplayCount)
            {
                return false;
            }

            // Inside the window and below the threshold, only delighters pass. For example, with a
            // tracking time 2 days ago, a count of 0 and a threshold of 3, a quota notification
            // returns true and is dropped, while a StoriesNotification returns false and proceeds.
            return !notification.IsDelighter;
        }

        public void ElapseTypes(NotificationType type)
        {
            IEnumerable<INotification> notificationsOfType = null;
            lock (_notificationLock)
            {
                // Where is deferred, so the filter runs on the dictionary only when Any and ToList
                // enumerate it below.
                notificationsOfType = _notifications.Values.Where(n => n.Type == type);
            }

            if (notificationsOfType.Any())
            {
                // ToList copies the matches first because Elapse removes entries from
                // _notifications. Removing entries while enumerating the dictionary's Values would
                // throw InvalidOperationException.
                foreach (var notification in notificationsOfType.ToList())
                {
                    Elapse(notification);
                }
            }
        }

        /// <summary>
        /// Works like ElapseTypes but takes a caller-supplied filter; the predicate runs during Any
        /// until the first match, then again over every notification during ToList.
        /// </summary>
        public void ElapsePredicate(Func<INotification, bool> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            IEnumerable<INotification> notificationsOfPredicate = null;
            lock (_notificationLock)
            {
                notificationsOfPredicate = _notifications.Values.Where(predicate);
            }

            if (notificationsOfPredicate.Any())
            {
                foreach (var notification in notificationsOfPredicate.ToList())
                {
                    Elapse(notification);
                }
            }
        }

        public void Elapse(INotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            var removed = false;
            lock (_notificationLock)
            {
                // Whether the removal succeeds decides ownership: only the call that actually
                // removes the Id emits the elapsed event. A timer elapse and a manual elapse of
                // the same notification therefore produce one event.
                removed = _notifications.Remove(notification.Id);
            }

            if (!removed)
            {
                // Already elapsed
                return;
            }

            _notificationElapsed.OnNext(notification);

            lock (_notificationLock)
            {
                // A read event is raised each time an elapse leaves the set empty.
                if (!_notifications.Any())
                {
                    _eventService.Publish(new PopupNotificationReadEvent());
                }

                // Cancelling stops a pending delayed run, and the source is then disposed and
                // dropped so that no entry remains for an elapsed notification.
                if (_cancellations.TryGetValue(notification.Id, out var cancellation))
                {
                    if (!cancellation.IsCancellationRequested)
                    {
                        cancellation.Cancel();
                    }

                    cancellation.Dispose();
                    _cancellations.Remove(notification.Id);
                }
            }

        }

        /// <summary>
        /// Returns the dictionary's live Values collection rather than a copy, so it reflects later
        /// Publish and Elapse calls.
        /// </summary>
        private IEnumerable<INotification> GetNotifications()
        {
            lock (_notificationLock)
            {
                return _notifications.Values;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// disposing is always true here, because the public Dispose is the only caller; only the
        /// two subjects are disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _notificationPublished.Dispose();
            _notificationElapsed.Dispose();
        }
    }
}
