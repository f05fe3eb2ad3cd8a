/*
 * Hosts the main drive view and links it to the window's view model through Rx subscriptions. The
 * constructor builds DriveMainView. WireEvents then subscribes it to tab changes, navigation menu
 * collapse, the global worker state, pause/resume clicks and the This Day photo flow. Every
 * subscription goes into one CompositeDisposable held in _subscriptions. Each subscription
 * observes on the main-thread scheduler before touching the view, since AppKit views must be
 * updated on the main thread. Dispose releases the subscriptions and then the view.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class DriveMainViewController : NSViewController
    {
        private readonly IDisposable _subscriptions;

        public DriveMainViewController(
            DriveWindowViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel","[NullGuard] viewModel is null.");
            }

            // The view is assigned to the base property so the controller owns it, then cast into
            // the typed View property, which hides the base one. WireEvents must come after this,
            // because it subscribes to View's members.
            base.View = new DriveMainView(viewModel);
            View = base.View as DriveMainView;
            _subscriptions = WireEvents(viewModel);
        }

        private IDisposable WireEvents(DriveWindowViewModel viewModel)
        {
            var scope = new CompositeDisposable();

            // Each ActiveTab change selects the matching screen in the view.
            viewModel.ObservableForPropertyValue(v => v.ActiveTab)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.SelectScreen)
                .WithScope(scope);

            // A collapse or expand of the navigation menu refreshes the home view only while Home
            // is the active tab. Changes made on other tabs are dropped, not deferred.
            viewModel.NavMenuViewModel.ObservableForPropertyValue(x => x.Collapsed)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(_ => viewModel.ActiveTab == Screen.Home)
                .Subscribe(_ => View.RefreshHomeView())
                .WithScope(scope);

            // Globaltoggle start
            viewModel.AppStatus.WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(currentGlobalState =>
                {
                    // The toggle is enabled for any state but Stopped, and shows the paused form only
                    // for Paused.
                    View.RefreshPauseResume(currentGlobalState != AggregatedWorkerState.Stopped, currentGlobalState == AggregatedWorkerState.Paused);
                })
                .WithScope(scope);

            // Where runs before Skip, so the dropped value is the first Paused or Running one, and
            // Stopped never counts. Worked: Running is skipped, Paused shows the paused toast and
            // Stopped is filtered out. A following Paused is then suppressed by
            // DistinctUntilChanged, and Running shows the unpaused toast.
            viewModel.AppStatus.WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState)
                .Where(x => x == AggregatedWorkerState.Paused || x == AggregatedWorkerState.Running)
                .Skip(1) // Ignore first notification which tells whether paused or running which we already know
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(currentGlobalState =>
                {
                    if (currentGlobalState == AggregatedWorkerState.Paused)
                    {
                        View.ShowOrRefreshGlobalToggleToastView(Strings.clouddrive_desktop_globaltoggle_all_activity_paused);
                    }
                    else if (currentGlobalState == AggregatedWorkerState.Running)
                    {
                        View.ShowOrRefreshGlobalToggleToastView(Strings.clouddrive_desktop_globaltoggle_all_activity_unpaused);
                    }
                })
                .WithScope(scope);

            // The click carries the requested action: true runs the pause command and false the
            // resume command. A null command makes the click do nothing.
            View.OnPauseResumeClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(pause =>
                {
                    if (pause)
                    {
                        viewModel.TransfersPauseCommand?.Execute(null);
                    }
                    else
                    {
                        viewModel.TransfersResumeCommand?.Execute(null);
                    }
                })
                .WithScope(scope);
            // Globaltoggle end

            HomeTabViewModel homeTabVM = viewModel.HomeTabViewModel;

            // The view model's open command runs first. The overlay is shown only when that leaves
            // ThisDayInfo set.
            homeTabVM.DelightersViewModel.OpenThisDayClicked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ThisDayPhotoViewModel thisDayVM = homeTabVM.ThisDayPhotoViewModel;
                    thisDayVM.OpenThisDayView.Execute(null);

                    if (thisDayVM.ThisDayInfo != null)
                    {
                        View.ShowThisDayOverlay();

                        // Take(1) ends this inner subscription at the first close click, so each
                        // opening removes the overlay once. The inner subscription is also added
                        // to the shared scope.
                        thisDayVM.OnCloseThisDayClicked.Take(1)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_2 =>
                            {
                                View.RemoveThisDayOverlay();
                            })
                            .WithScope(scope);
                    }
                })
                .WithScope(scope);

            return scope;
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The subscriptions are released before the view they update.
                _subscriptions?.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }

        public DriveMainView View { get; }

        public override void ViewDidLayout()
        {
            base.ViewDidLayout();
            // Runs after every layout pass. Clearing first leaves the view registered for exactly
            // the file-name pasteboard type, so it accepts dragged files.
            View.UnregisterDraggedTypes();
            View.RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType });
        }
    }
}
