/*
 * Builds the status popup's view model, which holds the account and app status, the three
 * transfer-row view models and a list of notifications kept sorted by type. The constructor seeds
 * the list from the notification center's current notifications, skipping story notifications. It
 * then hands the collection and a lock object to the binding layer and subscribes to published and
 * elapsed notifications, which add and remove items under that same lock. Dispose releases the
 * three row view models and both subscriptions.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public class StatusPopupViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// The binding layer receives this same object at registration, and PushNotification and
        /// RemoveNotification take it around every change to Notifications.
        /// </summary>
        private readonly object _notificationLock;
        /// <summary>
        /// A CompositeDisposable holding the published and elapsed subscriptions; disposing it
        /// stops all further list updates.
        /// </summary>
        private readonly IDisposable _scope;
        public StatusPopupViewModel(
            IPopupNotificationCenter notificationCenter,
            IBindingOperations bindingOperations,
            IAccountInfo accountInfo,
            IAppStatus appStatus,
            BackupStateRowViewModel backupStateRowViewModel,
            DownloadStateRowViewModel downloadStateRowViewModel,
            SyncStateRowViewModel syncStateRowViewModel)
        {
            if (notificationCenter == null) throw new ArgumentNullException("notificationCenter", "[NullGuard] notificationCenter is null.");
            if (bindingOperations == null) throw new ArgumentNullException("bindingOperations", "[NullGuard] bindingOperations is null.");
            if (accountInfo == null) throw new ArgumentNullException("accountInfo", "[NullGuard] accountInfo is null.");
            if (appStatus == null) throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            if (backupStateRowViewModel == null) throw new ArgumentNullException("backupStateRowViewModel", "[NullGuard] backupStateRowViewModel is null.");
            if (downloadStateRowViewModel == null) throw new ArgumentNullException("downloadStateRowViewModel", "[NullGuard] downloadStateRowViewModel is null.");
            if (syncStateRowViewModel == null) throw new ArgumentNullException("syncStateRowViewModel", "[NullGuard] syncStateRowViewModel is null.");
            _notificationLock = new object();

            AccountInfo = accountInfo;
            AppStatus = appStatus;
            BackupStateRowViewModel = backupStateRowViewModel;
            DownloadStateRowViewModel = downloadStateRowViewModel;
            SyncStateRowViewModel = syncStateRowViewModel;

            // Ordering uses only the notification Type, so two notifications of equal Type compare
            // as 0 and their relative order is left to the collection.
            Notifications = new SortedObservableCollection<INotification>(
                (n1, n2) => n1.Type.CompareTo(n2.Type));
            // Story notifications are filtered out here and in both subscriptions, so none ever
            // enters the list.
            foreach (var notification in notificationCenter.Notifications.Where(n => !(n is StoriesNotification)))
            {
                Notifications.Add(notification);
                // The setter is private, so only seeding here and the two subscription handlers
                // change this flag.
                if (notification is ThisDayNotification) HasThisDayNotification = true;
            }

            // Registration comes after seeding and before subscribing, so every add or remove made
            // by a subscription happens with the collection already registered.
            bindingOperations.EnableCollectionSynchronization(Notifications, _notificationLock);

            _scope = WireObservables(notificationCenter);
        }

        #region Properties

        public bool HasThisDayNotification { get; private set; }

        public SortedObservableCollection<INotification> Notifications { get; }

        public BackupStateRowViewModel BackupStateRowViewModel { get; }

        public DownloadStateRowViewModel DownloadStateRowViewModel { get; }

        public SyncStateRowViewModel SyncStateRowViewModel { get; }

        public IAccountInfo AccountInfo { get; }
        public IAppStatus AppStatus { get; }
        #endregion

        #region Event Wiring

        private IDisposable WireObservables(IPopupNotificationCenter notificationCenter)
        {
            var result = new CompositeDisposable();
            // Published and elapsed streams get the same story filter as the seeding loop; each
            // handler runs on whatever thread the stream emits on.
            notificationCenter.NotificationPublished.Where(n => !(n is StoriesNotification))
                .Subscribe(PushNotification).WithScope(result);
            notificationCenter.NotificationElapsed.Where(n => !(n is StoriesNotification))
                .Subscribe(RemoveNotification).WithScope(result);
            return result;
        }

        private void PushNotification(INotification notification)
        {
            lock (_notificationLock)
            {
                Notifications.Add(notification);
            }
            // Only the collection change is inside the lock; the flag is set after the lock is
            // released.
            if (notification is ThisDayNotification) HasThisDayNotification = true;
        }

        private void RemoveNotification(INotification notification)
        {
            lock (_notificationLock)
            {
                Notifications.Remove(notification);
            }
            // Removing any ThisDayNotification sets the flag to false.
            if (notification is ThisDayNotification) HasThisDayNotification = false;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// The row view models come in through the constructor, but this view model disposes them,
        /// so it owns them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BackupStateRowViewModel.Dispose();
                DownloadStateRowViewModel.Dispose();
                SyncStateRowViewModel.Dispose();
                _scope.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
