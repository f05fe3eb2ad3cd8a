/*
 * Backs the home tab's stats and plan panel. It exposes the cloud stats, cold-boot status and a
 * stat provider for binding, and keeps PlanName and PlanSubHeader in step with the account's
 * quota. Its commands publish a plan intent or open the web view filtered to photos or videos. A
 * change to the account's Quota rewrites the plan text, and a change to RecognitionEnabled fetches
 * a new stat of the day on a background task. Dispose releases both subscriptions along with the
 * stats object and the stat provider.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Stats;
using Amazon.CloudDrive.Infrastructure.Stats.Aggregation;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.UpsellWindow;
using DynamicData;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.HomeTab
{
    /// <summary>
    /// Carries no data; OpenUpsellCommand publishes it through the event service.
    /// </summary>
    public class ShowYourPlanIntent : UserIntentEvent
    {
        public ShowYourPlanIntent() : base() { }
    }

    public sealed class YourStatsViewModel : ReactiveLiteObject
    {
        private readonly IDisposable _quotaSubscription;
        private readonly IDisposable _recognitionSubscription;

        /// <summary>
        /// Refresh gate: an overlapping Refresh call returns at once.
        /// </summary>
        private long _refreshLock;

        private string _planName;

        private string _planSubHeader;

        public YourStatsViewModel([NotNull] LaunchCloudDriveLinkCommand launchLinkCommand,
            [NotNull] IEventService eventService,
            [NotNull] ICloudStats cloudStats,
            [NotNull] IAccountInfo accountInfo,
            [NotNull] IColdBootStatus coldBootStatus,
            [NotNull] RandomAggregationStatProvider statProvider,
            [NotNull] IUpsellWindowService upsellWindowService)
        {
            if (launchLinkCommand == null)
            {
                throw new ArgumentNullException(nameof(launchLinkCommand));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (cloudStats == null)
            {
                throw new ArgumentNullException(nameof(cloudStats));
            }

            if (accountInfo == null)
            {
                throw new ArgumentNullException(nameof(accountInfo));
            }

            if (coldBootStatus == null)
            {
                throw new ArgumentNullException(nameof(coldBootStatus));
            }

            if (statProvider == null)
            {
                throw new ArgumentNullException(nameof(statProvider));
            }

            if (upsellWindowService == null)
            {
                throw new ArgumentNullException(nameof(upsellWindowService));
            }

            CloudStats = cloudStats;
            ColdBootStatus = coldBootStatus;
            StatProvider = statProvider;

            // The command ignores its parameter and only publishes the intent.
            OpenUpsellCommand = new DelegateCommand(a => { eventService.Publish(new ShowYourPlanIntent()); });

            OpenWebWithPhotosFilter = new DelegateCommand(o => { HomeTabExtensions.OpenHomeTabLink(launchLinkCommand, CloudDriveLink.LaunchWithPhotosFilter, "Photos", Pivots.HomeTabEvent.Stats); });
            OpenWebWithVideosFilter = new DelegateCommand(o => { HomeTabExtensions.OpenHomeTabLink(launchLinkCommand, CloudDriveLink.LaunchWithVideosFilter, "Video", Pivots.HomeTabEvent.Stats); });

            // The prime flag is read from accountInfo at each quota change rather than observed,
            // so a change to that flag alone does not redo the plan text.
            _quotaSubscription = accountInfo.ObservableForPropertyValue(ai => ai.Quota).Subscribe(newQuotaBytes => UpdatePlanName(newQuotaBytes, accountInfo.HasPrimeBenefit));
            // The notification is observed on the main scheduler, then the stat fetch is handed to
            // the thread pool, and its faults are observed rather than thrown.
            _recognitionSubscription = accountInfo.ObservableForPropertyValue(ai => ai.RecognitionEnabled).ObserveOn(RxApp.MainThreadScheduler).Subscribe(a => Task.Run(RefreshAsync).ObserveFaults());
        }

        public string PlanName
        {
            get => _planName;
            set => RaiseAndSetIfChanged(ref _planName, value);
        }

        public string PlanSubHeader
        {
            get => _planSubHeader;
            set => RaiseAndSetIfChanged(ref _planSubHeader, value);
        }

        public RandomAggregationStatProvider StatProvider { get; }

        public ICloudStats CloudStats { get; }

        public IColdBootStatus ColdBootStatus { get; }

        public ICommand OpenUpsellCommand { get; }

        public ICommand OpenWebWithPhotosFilter { get; }
        public ICommand OpenWebWithVideosFilter { get; }

        public void Refresh(bool isColdBooting = false)
        {
            if (!Interlock.TryLock(ref _refreshLock))
            {
                return;
            }

            try
            {
                // A cold-boot call takes and releases the gate but skips the stats refresh.
                if (isColdBooting)
                {
                    return;
                }

                CloudStats.Refresh();
            }
            finally
            {
                Interlock.Unlock(ref _refreshLock);
            }
        }


        public void UpdatePlanName(long quotaBytes, bool hasPrimeBenefit)
        {
            // Formats the quota with at most two decimals. On a prime account the label is a fixed
            // string and the size goes into the sub-header; otherwise the size becomes the label
            // and the sub-header is the uppercased plan caption.
            var fileSize = new FileSize(quotaBytes, "0.##").ToString();
            if (hasPrimeBenefit)
            {
                PlanName = Strings.clouddrive_desktop_unlimitedphotos;
                PlanSubHeader = string.Format(Strings.clouddrive_desktop_hometab_yourplanprime_subheaderformat, fileSize);
            }
            else
            {
                PlanName = fileSize;
                PlanSubHeader = Strings.clouddrive_desktop_hometab_yourplan.ToUpper();
            }
        }

        public async Task RefreshAsync()
        {
            // The returned stat is not used here; views reach stats through the exposed
            // StatProvider.
            await StatProvider.GetStatOfTheDay().ConfigureAwait(false);
        }

        protected override void Dispose(bool disposing)
        {
            // CloudStats and StatProvider are disposed with this view model, together with both
            // subscriptions.
            if (disposing)
            {
                _quotaSubscription?.Dispose();
                _recognitionSubscription?.Dispose();
                ((IDisposable) CloudStats)?.Dispose();
                StatProvider?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
