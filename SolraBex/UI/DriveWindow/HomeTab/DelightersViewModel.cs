/*
 * Feeds the home tab's delighter section with one "this day" photo set and a sorted list of
 * stories, both taken from delighter notifications of the popup notification center. The
 * constructor first replays the notifications the center already holds. It then subscribes to
 * published and elapsed notifications, so later ones add or remove content, and starts a
 * background load of stories from the delighter service. Changes to the story collection in this
 * class are made under _storiesLock, and the same lock is registered with the binding layer for
 * collection synchronization. The commands log metrics and either open a link, publish a backup
 * intent, or only push a signal to OpenThisDayClicked for a subscriber to act on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.PopupNotificationCenter.Story;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.HomeTab
{
    public sealed class DelightersViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Holds the two notification subscriptions made by WireObservables; Dispose releases them.
        /// </summary>
        private readonly IDisposable _scope;
        /// <summary>
        /// Guards StoryInfos; handing this object to EnableCollectionSynchronization makes bound
        /// views lock on it too while they read the collection.
        /// </summary>
        private readonly object _storiesLock = new object();

        private readonly IPopupNotificationCenter _notificationCenter;
        private readonly IDelighterService _delighterService;
        /// <summary>
        /// Emits one value per OpenThisDayCommand execution and is exposed only as
        /// OpenThisDayClicked.
        /// </summary>
        private readonly Subject<Unit> _thisDayClicked = new Subject<Unit>();
        private ThisDayInfo _thisDayInfo;

        public DelightersViewModel([NotNull] IPopupNotificationCenter notificationCenter,
            [NotNull] IEventService eventService,
            [NotNull] IFolderManager folderManager,
            [NotNull] IBindingOperations bindingOperations,
            [NotNull] IDelighterService delighterService,
            [NotNull] LaunchCloudDriveLinkCommand launchLinkCommand)
        {
            if (notificationCenter == null) throw new ArgumentNullException(nameof(notificationCenter));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (folderManager == null) throw new ArgumentNullException(nameof(folderManager));
            if (bindingOperations == null) throw new ArgumentNullException(nameof(bindingOperations));
            if (delighterService == null) throw new ArgumentNullException(nameof(delighterService));
            if (launchLinkCommand == null) throw new ArgumentNullException(nameof(launchLinkCommand));

            _notificationCenter = notificationCenter;
            _delighterService = delighterService;

            // Sorted by StoryInfo.DefaultComparer, so stories appear in comparer order rather than
            // in the order a notification lists them.
            StoryInfos = new SortedObservableCollection<StoryInfo>(StoryInfo.DefaultComparer);

            BrowseAndBackupCommand = new DelegateCommand(
                o => eventService.ExecuteHomeTabIntent(
                    new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                    {
                        BackupConfigurationMode = BackupConfigurationMode.Create,
                        InitialPath = folderManager.GetFolderPath(FolderType.Pictures),
                        CanChangeSource = true,
                        CanChangeDestination = true
                    }), Pivots.HomeTabEvent.Browse));

            // The command parameter is cast to StoryInfo to build the story link, so the view must
            // bind the clicked story as the parameter.
            OpenStoryCommand = new DelegateCommand(
                o => launchLinkCommand.OpenHomeTabLink(CloudDriveLink.GetStoryLink((StoryInfo)o), "Story",
                    Pivots.HomeTabEvent.Memories));

            OpenAllStoriesCommand = new DelegateCommand(
                o => launchLinkCommand.OpenHomeTabLink(CloudDriveLink.Stories, "Stories", Pivots.HomeTabEvent.Memories));

            // The parameter is cast to string and recorded as the page the view was opened from; a
            // non-null parameter that is not a string throws InvalidCastException.
            OpenThisDayCommand = new DelegateCommand(fromPage =>
            {
                App.AddBusinessMetric(BusinessMetrics.ThisDay, 1L, "ViewOpened", (string)fromPage, null,
                    LogEventLevel.Information);
                _thisDayClicked.OnNext(Unit.Default);
            });

            // Registered before any notification is replayed, pairing the collection with
            // _storiesLock for later changes made off the UI thread.
            InvokeOnMainThread(() => bindingOperations.EnableCollectionSynchronization(StoryInfos, _storiesLock));

            // Replays notifications published before this instance existed, which
            // TryAddNotification filters down to delighters.
            foreach (var notification in notificationCenter.Notifications)
            {
                TryAddNotification(notification);
            }

            // The screen-view tag reflects the replay result: "ThisDay" if a this-day notification
            // with photos was found, "NoThisDay" otherwise.
            if (ThisDayInfo == null)
            {
                FireScreenViewBusinessMetric("NoThisDay");
            }
            else
            {
                FireScreenViewBusinessMetric("ThisDay");
            }

            _scope = WireObservables();

            // Not awaited, so the constructor returns before stories load; faults are passed to
            // ObserveFaults.
            Task.Run(LoadStories).ObserveFaults();
        }

        [CanBeNull]
        public ThisDayInfo ThisDayInfo
        {
            get => _thisDayInfo;
            set => RaiseAndSetIfChanged(ref _thisDayInfo, value);
        }

        public SortedObservableCollection<StoryInfo> StoryInfos { get; }

        public ICommand BrowseAndBackupCommand { get; }
        public ICommand OpenStoryCommand { get; }
        public ICommand OpenAllStoriesCommand { get; }
        public ICommand OpenThisDayCommand { get; set; }

        public IObservable<Unit> OpenThisDayClicked => _thisDayClicked;

        private IDisposable WireObservables()
        {
            var scope = new CompositeDisposable();

            _notificationCenter.NotificationPublished
                .Subscribe(TryAddNotification)
                .WithScope(scope);

            _notificationCenter.NotificationElapsed
                .Subscribe(TryRemoveNotification)
                .WithScope(scope);
            return scope;
        }

        /// <summary>
        /// A this-day notification replaces ThisDayInfo only when it carries at least one photo, so
        /// an empty one keeps the current value. A stories notification with a null or empty list
        /// leaves the collection as is; otherwise it replaces the whole content. Other notification
        /// types match no case and are ignored.
        /// </summary>
        private void TryAddNotification(INotification notification)
        {
            if (!notification.IsDelighter)
            {
                return;
            }

            switch (notification)
            {
                case ThisDayNotification n:
                    if (n.ThisDayInfo.PhotoMetadatas.Any())
                    {
                        ThisDayInfo = n.ThisDayInfo;
                    }

                    break;
                case StoriesNotification n:
                    lock (_storiesLock)
                    {
                        if (n.StoryInfos?.Any() == true)
                        {
                            StoryInfos.ClearAndAddRange(n.StoryInfos);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// A this-day entry is cleared only when the elapsed notification carries the very same
        /// ThisDayInfo object that is shown, so an older notification elapsing cannot clear a newer
        /// one. For stories, each listed story is removed one by one; a null list counts as empty.
        /// </summary>
        private void TryRemoveNotification(INotification notification)
        {
            if (!notification.IsDelighter)
            {
                return;
            }

            switch (notification)
            {
                case ThisDayNotification n:
                    if (ReferenceEquals(ThisDayInfo, n.ThisDayInfo))
                    {
                        ThisDayInfo = null;
                        // Fired only when content is actually cleared, so the metric marks the
                        // moment the view falls back to no this-day entry.
                        FireScreenViewBusinessMetric("NoThisDay");
                    }

                    break;
                case StoriesNotification n:
                    lock (_storiesLock)
                    {
                        foreach (var story in n.StoryInfos ?? Enumerable.Empty<StoryInfo>())
                        {
                            StoryInfos.Remove(story);
                        }
                    }

                    break;
            }
        }

        private static void FireScreenViewBusinessMetric(string tag)
        {
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1L, tag, "Home", null, LogEventLevel.Information);
        }

        /// <summary>
        /// The continuation runs whether the fetch succeeds or faults. Reading t.Exception observes
        /// a fault, and the continuation completes normally, so LoadStories does not fault because
        /// of it. The fetched result is not used here; on success a "Stories" screen view is
        /// recorded only if StoryInfos already holds stories.
        /// </summary>
        private async Task LoadStories()
        {
            await _delighterService.GetStoriesNotification().ContinueWith(t =>
            {
                if (t.Exception == null)
                {
                    if (StoryInfos.Any())
                    {
                        FireScreenViewBusinessMetric("Stories");
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Ends the notification subscriptions so the center no longer calls into this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
