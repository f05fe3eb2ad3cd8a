/*
 * Owns the home tab's root view and decides from the view model which content HomeTabView shows.
 * On construction it creates a DriveTabItemView, pins a HomeTabView to its edges, and subscribes
 * to changes in the view model. Deselecting the tab switches the content back to the loading
 * spinner. Changes to tab state, cold-boot state, selection and the recent uploads collection all
 * re-run one decision that picks the loading, cold-boot, empty or main view. All subscriptions
 * share one CompositeDisposable, which Dispose releases.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using ReactiveUI;
using ReactiveUI.Legacy;
using AppKit;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews;
using Amazon.CloudDrive.Infrastructure;
using System.Collections.Specialized;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home
{
    public class HomeTabViewController : NSViewController
    {
        private readonly HomeTabViewModel _homeTabViewModel;
        private HomeTabView _homeTabView;
        private IDisposable _tabStateSubscription;

        /// <summary>
        /// This typed property hides the base View and refers to the same DriveTabItemView that is
        /// assigned to base.View.
        /// </summary>
        public DriveTabItemView View { get; private set; }

        public HomeTabViewController(HomeTabViewModel homeTabViewModel)
        {
            _homeTabViewModel = homeTabViewModel ?? throw new ArgumentNullException(nameof(homeTabViewModel));
            InitializeViews();
        }

        private void InitializeViews()
        {
            // base.View is assigned first and then cast back into the typed View property, so both
            // refer to one object.
            base.View = new DriveTabItemView();
            View = base.View as DriveTabItemView;

            _homeTabView = new HomeTabView();
            View.AddSubview(_homeTabView);

            View.AddConstraints(new[] {
                NSLayoutConstraint.Create(_homeTabView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_homeTabView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_homeTabView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_homeTabView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View, NSLayoutAttribute.Bottom, 1, 0)
            });

            // The returned CompositeDisposable holds both subscriptions, so disposing it in
            // Dispose ends them together.
            _tabStateSubscription = WireTabStateChanges();
        }

        private IDisposable WireTabStateChanges()
        {
            var compositeDisposable = new CompositeDisposable();

            // When IsSelected turns false, the shown content is replaced by the loading spinner;
            // ObserveOn runs that view change on the main thread scheduler.
            _homeTabViewModel
                .ObservableForPropertyValue(x => x.IsSelected)
                .Where(isSelected => !isSelected).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _homeTabView.AddLoadingView(); }).WithScope(compositeDisposable);

            // Any of four signals triggers the same re-evaluation: a TabState change, a
            // ColdBootState change, the tab becoming selected, or a change to the recent uploads
            // collection. Each signal is reduced to Unit, and the handler reads the current values
            // instead of the event payload.
            Observable.Merge(
                _homeTabViewModel.ObservableForProperty(x => x.TabState).ToUnit(),
                _homeTabViewModel.ColdBootStatus.ObservableForPropertyValue(x => x.ColdBootState).ToUnit(),
                _homeTabViewModel.ObservableForPropertyValue(x => x.IsSelected).Where(isSelected => isSelected).ToUnit(),
                Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => _homeTabViewModel.RecentUploadsViewModel.RecentUploads.CollectionChanged += h,
                    h => _homeTabViewModel.RecentUploadsViewModel.RecentUploads.CollectionChanged -= h).ToUnit()
            )
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // Example: InProgress with 0 recent uploads shows the cold-boot view; InProgress
                // with 3 uploads goes to the last branch and shows the empty or main view
                // according to TabState.
                var coldBootState = _homeTabViewModel.ColdBootStatus.ColdBootState;

                // The default ColdBootState value leads to the spinner; the State check keeps a
                // spinner that is already shown from being rebuilt.
                if (coldBootState == default(ColdBootState) && _homeTabView.State != HomeTabViewState.ShowingLoadingView)
                {
                    _homeTabView.AddLoadingView();
                }
                else if (coldBootState == ColdBootState.InProgress
                         && _homeTabViewModel.RecentUploadsViewModel.RecentUploads.Count == 0
                         && _homeTabView.State != HomeTabViewState.ShowingColdBootingView)
                {
                    _homeTabView.AddColdBootingView(_homeTabViewModel.ColdBootStatus);
                }
                else if (coldBootState == ColdBootState.Complete
                         || coldBootState == ColdBootState.InProgress && _homeTabViewModel.RecentUploadsViewModel.RecentUploads.Count > 0)
                {
                    // Inside this branch, a TabState other than EmptyState or MainTab leaves the
                    // current view in place.
                    if (_homeTabViewModel.TabState == DriveWindowTabState.EmptyState && _homeTabView.State != HomeTabViewState.ShowingEmptyView)
                    {
                        _homeTabView.AddEmptyView(_homeTabViewModel);
                    }
                    else if (_homeTabViewModel.TabState == DriveWindowTabState.MainTab && _homeTabView.State != HomeTabViewState.ShowingMainView)
                    {
                        _homeTabView.AddMainView(_homeTabViewModel);
                    }
                }
            })
            .WithScope(compositeDisposable);

            return compositeDisposable;
        }

        /// <summary>
        /// Discards and rebuilds the kind of view already shown, using current view model values,
        /// without re-running the selection logic.
        /// </summary>
        public void RefreshView()
        {
            switch (_homeTabView.State)
            {
                case HomeTabViewState.ShowingMainView:
                    _homeTabView.AddMainView(_homeTabViewModel);
                    break;
                case HomeTabViewState.ShowingEmptyView:
                    _homeTabView.AddEmptyView(_homeTabViewModel);
                    break;
                case HomeTabViewState.ShowingColdBootingView:
                    _homeTabView.AddColdBootingView(_homeTabViewModel.ColdBootStatus);
                    break;
                case HomeTabViewState.ShowingLoadingView:
                    _homeTabView.AddLoadingView();
                    break;
            }
        }

        /// <summary>
        /// Subscriptions are disposed first, so no later notification reaches a HomeTabView that is
        /// being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tabStateSubscription?.Dispose();
                _homeTabView?.RemoveFromSuperview();
                _homeTabView?.Dispose();
                View?.Dispose();
            }

            _tabStateSubscription = null;
            _homeTabView = null;
            View = null;

            base.Dispose(disposing);
        }
    }
}
