/*
 * Drives the stats panel from a cold-boot status and a stats view model. A subscription kept for
 * the controller's lifetime watches the cold-boot state. While booting, it shows a progress view
 * fed by ProgressValue. On completion, it swaps in the plan, photo-count, video-count and fun-stat
 * views, each bound to view-model properties and wired to commands. Each phase disposes the other
 * phase's subscription bags before building its own. Property changes are handled on
 * RxApp.MainThreadScheduler.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.Helpers;
using System.Reactive.Disposables;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using System.Reactive.Linq;
using Amazon.CloudDrive.Infrastructure.Stats.Aggregation;
using System.Reactive;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class YourStatsViewController : NSViewController
    {
        /// <summary>
        /// _baseSubscriptions lives until Dispose. The other three bags belong to the
        /// completed-boot phase and are disposed and nulled whenever either phase is rewired.
        /// </summary>
        CompositeDisposable _baseSubscriptions, _mainViewSubscriptions, _funStatInnerSubscriptions, _ctaSubscriptions;
        /// <summary>
        /// Single disposables that are replaced, never accumulated: a new value is assigned only
        /// after the old one is disposed.
        /// </summary>
        IDisposable _funStatsNavigationSubscription, _loadingViewSubscriptions;

        public YourStatsViewController(IColdBootStatus coldBootStatus, YourStatsViewModel yourStatsViewModel)
        {
            if (coldBootStatus == null)
                throw new ArgumentNullException(nameof(coldBootStatus));
            
            if (yourStatsViewModel == null)
                throw new ArgumentNullException(nameof(yourStatsViewModel));

            // The typed View property below hides NSViewController.View. Setting base.View first
            // and then reading it back makes both refer to the same YourStatsView instance.
            base.View = new YourStatsView();
            View = base.View as YourStatsView;
            WireBaseEvents(coldBootStatus, yourStatsViewModel);
        }

        /// <summary>
        /// Registers only the cold-boot handler. All other wiring happens inside it, once the state
        /// decides which phase to show.
        /// </summary>
        void WireBaseEvents(IColdBootStatus coldBootStatus, YourStatsViewModel yourStatsViewModel)
        {
            _baseSubscriptions = new CompositeDisposable();
            // Scoped to _baseSubscriptions, so this handler keeps switching phases until Dispose.
            coldBootStatus.ObservableForPropertyValue(x => x.ColdBootState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(state =>
                {
                    switch (state)
                    {
                        // Unknown and InProgress show the same progress view. Any state not
                        // listed here leaves the panel as it is.
                        case ColdBootState.Unknown:
                        case ColdBootState.InProgress:
                            View.AddColdBootingView();
                            // Going from Unknown to InProgress runs this twice. The second call
                            // disposes the first progress subscription before subscribing again.
                            WireLoadingView(coldBootStatus);
                            break;

                        case ColdBootState.Complete:
                            // Clears the content area before the main views are added.
                            View.CleanUpContentViews();
                            WireMainView(yourStatsViewModel);
                            break;
                    }
                })
                .WithScope(_baseSubscriptions);
        }

        /// <summary>
        /// Callable repeatedly, for example on a second Complete. It first disposes every
        /// phase-specific subscription, so handlers from an earlier pass stop reacting before new
        /// ones are attached.
        /// </summary>
        private void WireMainView(YourStatsViewModel yourStatsViewModel)
        {
            _loadingViewSubscriptions?.Dispose();
            _loadingViewSubscriptions = null;
            _mainViewSubscriptions?.Dispose();
            _mainViewSubscriptions = null;
            _funStatInnerSubscriptions?.Dispose();
            _funStatInnerSubscriptions = null;
            _funStatsNavigationSubscription?.Dispose();
            _funStatsNavigationSubscription = null;
            _ctaSubscriptions?.Dispose();
            _ctaSubscriptions = null;

            _mainViewSubscriptions = new CompositeDisposable();
            // Assigning a SerialDisposable's Disposable disposes the previous value, which keeps
            // one click subscription per button.
            var planClickSubscription = new SerialDisposable();
            var photosClickSubscription = new SerialDisposable();
            var videosClickSubscription = new SerialDisposable();
            // Adding the serial holders to the bag means disposing the bag also ends whichever
            // click subscription each currently holds.
            _mainViewSubscriptions.Add(planClickSubscription);
            _mainViewSubscriptions.Add(photosClickSubscription);
            _mainViewSubscriptions.Add(videosClickSubscription);
            
            yourStatsViewModel.ObservableForPropertyValue(x => x.PlanName)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(planName =>
                {
                    // PlanSubHeader is read only when PlanName changes, so a change to the
                    // sub-header alone does not refresh this view.
                    View.AddorRefreshPlanView(planName, yourStatsViewModel.PlanSubHeader);
                    // Each plan-name change replaces the previous click subscription, so one
                    // click runs the upsell command once.
                    planClickSubscription.Disposable = View.YourPlanView.IconButtonClick
                        .Subscribe(_ =>
                        {
                            yourStatsViewModel.OpenUpsellCommand.Execute(null);
                        });
                })
                .WithScope(_mainViewSubscriptions);

            yourStatsViewModel.CloudStats.ObservableForPropertyValue(x => x.PhotosCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(photos =>
                {
                    // Uses the same count format as the fun-stat text, so the photo, video and
                    // fun-stat counts read alike.
                    View.AddOrRefreshPhotosCountView(string.Format(Strings.clouddrive_desktop_hometab_yourphotostats_statscountformat, photos));
                    photosClickSubscription.Disposable = View.PhotosCountView.IconButtonClick
                        .Subscribe(_ =>
                        {
                            yourStatsViewModel.OpenWebWithPhotosFilter.Execute(null);
                        });
                })
                .WithScope(_mainViewSubscriptions);

            yourStatsViewModel.CloudStats.ObservableForPropertyValue(x => x.VideosCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(videos =>
                {
                    View.AddOrRefreshVideosCountView(string.Format(Strings.clouddrive_desktop_hometab_yourphotostats_statscountformat, videos));
                    videosClickSubscription.Disposable = View.VideosCountView.IconButtonClick
                        .Subscribe(_ =>
                        {
                            yourStatsViewModel.OpenWebWithVideosFilter.Execute(null);
                        });
                })
                .WithScope(_mainViewSubscriptions);

            // Each non-None category rebuilds the fun-stat view and rewires its navigation and
            // inner subscriptions. Values of None are dropped, so the last category shown stays in
            // place.
            yourStatsViewModel.StatProvider.ObservableForPropertyValue(x => x.Category)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(category => category != AggregationCategory.None)
                .Subscribe(category =>
                {
                    // Title and text come from CurrentStatValue as it stands when the category
                    // arrives. Later value changes go through the CurrentStatValue subscription
                    // below.
                    View.AddFunStatView(GetFormattedFunStatContentTitle(yourStatsViewModel.StatProvider.CurrentStatValue, yourStatsViewModel.StatProvider.Category), GetFormattedFunStatContentText(yourStatsViewModel.StatProvider.CurrentStatValue));
                    View.FunStatsView.Icon = YourStatsView.AggregationCategoryToImage(category);
                    // Buttons show only for a non-Location category with more than one stat. With
                    // a null AggregationStat, the lifted comparison gives false, and so does a
                    // count of 1. A Time category with 3 stats gives true.
                    View.FunStatsView.ToggleNavigationButtons(category != AggregationCategory.Location && yourStatsViewModel.StatProvider.AggregationStat?.Stats.Count > 1);

                    // Replaces any earlier forward/backward subscription, so one click moves the
                    // provider one step.
                    WireFunStatsNavigation(yourStatsViewModel);

                    // Created on first use and reused while the main view is wired. WireMainView,
                    // WireLoadingView and Dispose dispose and null it.
                    _ctaSubscriptions = _ctaSubscriptions ?? new CompositeDisposable();
                    View.FunStatsView.IconButtonClick
                        .Subscribe(_ =>
                        {
                            // Reads the current stat's Name at click time, so the filter follows
                            // navigation made after wiring.
                            yourStatsViewModel.StatProvider.OpenWebWithStatsFilter.Execute(yourStatsViewModel.StatProvider.CurrentStatValue.Name);
                        })
                        .WithScope(_ctaSubscriptions);

                    // This bag is replaced when a new category arrives, so only one pair of
                    // IsRefreshing and CurrentStatValue subscriptions stays active.
                    _funStatInnerSubscriptions?.Dispose();
                    _funStatInnerSubscriptions = new CompositeDisposable();

                    yourStatsViewModel.StatProvider.ObservableForPropertyValue(x => x.IsRefreshing)
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Subscribe(View.FunStatsView.RefreshingUpdate)
                       .WithScope(_funStatInnerSubscriptions);

                    // Values with a zero Count are skipped, so the panel keeps showing the last
                    // non-empty stat.
                    yourStatsViewModel.StatProvider.ObservableForPropertyValue(x => x.CurrentStatValue)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Where(currentStatValue => currentStatValue.Count > 0)
                        .Subscribe(currentStatValue =>
                        {
                            View.RefreshFunStatView(GetFormattedFunStatContentTitle(currentStatValue, yourStatsViewModel.StatProvider.Category), GetFormattedFunStatContentText(currentStatValue));
                        })
                        .WithScope(_funStatInnerSubscriptions);
                })
                .WithScope(_mainViewSubscriptions);
        }

        /// <summary>
        /// Time uses the upper-cased no-date text when Name is null, else inserts Name into the
        /// upper-cased date format. Things picks the plural format when Count &gt; 1 and the
        /// singular one for 1 or less. For example, Count 3 gives the plural format. Other
        /// categories return Name unchanged and not upper-cased.
        /// </summary>
        static string GetFormattedFunStatContentTitle(AggregationStatValue currentStatValue, AggregationCategory currentCategory)
        {
            switch (currentCategory)
            {
                case AggregationCategory.Time:
                    return currentStatValue.Name == null ? Strings.clouddrive_desktop_hometab_funfact_nodate.ToUpper() : string.Format(Strings.clouddrive_desktop_hometab_funfact_dateformat.ToUpper(), currentStatValue.Name);

                case AggregationCategory.Things:
                    return string.Format(currentStatValue.Count > 1 ? Strings.clouddrive_desktop_hometab_funfact_thingsformat.ToUpper() : Strings.clouddrive_desktop_hometab_funfact_thingsformatsingular.ToUpper(), currentStatValue.Name);
                
                default:
                    return currentStatValue.Name;
            }
        }

        static string GetFormattedFunStatContentText(AggregationStatValue currentStatValue)
        {
            return string.Format(Strings.clouddrive_desktop_hometab_yourphotostats_statscountformat, currentStatValue.Count);
        }

        /// <summary>
        /// If either click stream is null, the null-conditional skips the whole chain, so that
        /// button simply gets no handler.
        /// </summary>
        void WireFunStatsNavigation(YourStatsViewModel yourStatsViewModel)
        {
            _funStatsNavigationSubscription?.Dispose();
            _funStatsNavigationSubscription = null;
            var compositeDisposable = new CompositeDisposable();

            View.FunStatsView.ForwardButtonClick
                ?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Both directions pass NavOrigin.Cycle to the provider's commands.
                    yourStatsViewModel.StatProvider.MoveNextCommand.Execute(NavOrigin.Cycle);
                })
                .WithScope(compositeDisposable);

            View.FunStatsView.BackwardButtonClick
                ?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    yourStatsViewModel.StatProvider.MovePreviousCommand.Execute(NavOrigin.Cycle);
                })
                .WithScope(compositeDisposable);

            // Stored only after both subscriptions exist, so a later rewire or Dispose ends both
            // together.
            _funStatsNavigationSubscription = compositeDisposable;
        }

        /// <summary>
        /// Ends every main-phase subscription first, so clicks and stat updates cannot reach views
        /// that the progress view replaces.
        /// </summary>
        void WireLoadingView(IColdBootStatus coldBootStatus)
        {
            _mainViewSubscriptions?.Dispose();
            _mainViewSubscriptions = null;
            _funStatInnerSubscriptions?.Dispose();
            _funStatInnerSubscriptions = null;
            _funStatsNavigationSubscription?.Dispose();
            _funStatsNavigationSubscription = null;
            _ctaSubscriptions?.Dispose();
            _ctaSubscriptions = null;

            _loadingViewSubscriptions?.Dispose();
            // Each ProgressValue change is passed to the progress view on the main thread.
            _loadingViewSubscriptions = coldBootStatus.ObservableForPropertyValue(x => x.ProgressValue)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.ColdBootingView.UpdateProgress);
        }

        public YourStatsView View { get; private set; }

        /// <summary>
        /// Subscriptions and the view are disposed only when disposing is true. The fields are
        /// nulled in both cases, so a repeated call finds nothing left to dispose. base.Dispose
        /// runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _funStatInnerSubscriptions?.Dispose();
                _baseSubscriptions?.Dispose();
                _mainViewSubscriptions?.Dispose();
                _loadingViewSubscriptions?.Dispose();
                _funStatsNavigationSubscription?.Dispose();
                _ctaSubscriptions?.Dispose();

                View?.Dispose();
            }
            _funStatInnerSubscriptions = null;
            _ctaSubscriptions = null;
            _baseSubscriptions = null;
            _mainViewSubscriptions = null;
            _loadingViewSubscriptions = null;
            _funStatsNavigationSubscription = null;

            View = null;

            base.Dispose(disposing);
        }
    }
}
