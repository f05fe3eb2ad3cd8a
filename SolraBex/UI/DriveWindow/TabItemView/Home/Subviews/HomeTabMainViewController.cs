/*
 * Owns a HomeTabMainView and keeps its delighters carousel in step with the DelightersViewModel.
 * Changes to the ThisDayInfo property or to the StoryInfos collection are observed, moved to the
 * main thread, and passed to the view's RefreshDelighters overloads. The view is created before
 * the subscriptions that bind to it, and the subscriptions are kept in one disposable released on
 * Dispose. When the view appears it is made first responder, so its arrow-key handling receives
 * keyboard input.
 */
using System;
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class HomeTabMainViewController : NSViewController
    {
        private readonly HomeTabViewModel _homeTabViewModel;

        /// <summary>
        /// Holds the subscriptions created by WireEvents until Dispose.
        /// </summary>
        private IDisposable _scope;

        public HomeTabMainViewController([AllowNull] HomeTabViewModel homeTabViewModel)
        {
            if (homeTabViewModel == null)
            {
                throw new ArgumentNullException(nameof(homeTabViewModel));
            }

            _homeTabViewModel = homeTabViewModel;
            Initialize();
        }

        private void Initialize()
        {
            base.View = new HomeTabMainView(_homeTabViewModel);
            // The typed View must be set before WireEvents runs. The ThisDayInfo subscription
            // binds View.RefreshDelighters as a method group, which reads View at that moment.
            View = base.View as HomeTabMainView;
            _scope = WireEvents();
        }

        private IDisposable WireEvents()
        {
            // Both pipelines are handed to this composite with WithScope, and it is returned to
            // become _scope. Each uses ObserveOn(RxApp.MainThreadScheduler) because the target is
            // an AppKit view.
            var disposable = new CompositeDisposable();

            // Event: DelightersViewModel.ThisDayInfo changed
            // Action: refresh Delighters cell
            _homeTabViewModel.DelightersViewModel
                .ObservableForPropertyValue(x => x.ThisDayInfo)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.RefreshDelighters)
                .WithScope(disposable);

            // Event: DelightersViewModel.StoryInfos changed
            // Action: refresh Delighters cell
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h => _homeTabViewModel.DelightersViewModel.StoryInfos.CollectionChanged += h, h => _homeTabViewModel.DelightersViewModel.StoryInfos.CollectionChanged -= h)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => View.RefreshDelighters(_homeTabViewModel.DelightersViewModel.StoryInfos))
                .WithScope(disposable);

            return disposable;
        }

        /// <summary>
        /// Hides NSViewController.View with a typed property so RefreshDelighters can be called
        /// without a cast. Initialize assigns it from base.View.
        /// </summary>
        public new HomeTabMainView View { get; private set; }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Ensure this view is the first responder so keyboard events will be captured.
            View?.Window?.MakeFirstResponder(View);
        }

        /// <summary>
        /// Subscriptions are ended before the view is disposed, so no further refreshes are sent to
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                View?.Dispose();
            }

            _scope = null;
            View = null;

            base.Dispose(disposing);

        }
    }
}
