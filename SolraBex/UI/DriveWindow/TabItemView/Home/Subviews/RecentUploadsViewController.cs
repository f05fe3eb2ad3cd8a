/*
 * Creates a RecentUploadsView for one view model and keeps it in sync by rendering once and then
 * re-rendering on the main-thread scheduler whenever RecentUploads raises CollectionChanged.
 * Button clicks are forwarded to the view model's commands. All subscriptions are collected in one
 * CompositeDisposable, which Dispose releases before it disposes the view.
 */
using System;
using System.Collections.Specialized;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    public class RecentUploadsViewController : NSViewController
    {
        #region Injected fields
        readonly IDisposable _scope;
        readonly RecentUploadsViewModel _recentUploadsViewModel;
        #endregion

        #region Public properties

        /// <summary>
        /// Hides the base View with the typed card and is set from base.View in the constructor.
        /// </summary>
        public new RecentUploadsView View { get; private set; }

        #endregion

        public RecentUploadsViewController(RecentUploadsViewModel recentUploadsViewModel)
        {
            if (recentUploadsViewModel == null) throw new ArgumentNullException(nameof(recentUploadsViewModel), "[NullGuard] recentUploadsViewModel is null.");

            _recentUploadsViewModel = recentUploadsViewModel;
            // Must be assigned before WireObservables, which reads View right away.
            base.View = new RecentUploadsView();
            View = base.View as RecentUploadsView;

            _scope = WireObservables(recentUploadsViewModel);
        }

        #region Private methods

        IDisposable WireObservables(RecentUploadsViewModel recentUploadsViewModel)
        {
            var disposables = new CompositeDisposable();

            // The browse button can be created by any refresh, so it is subscribed again after
            // each one; the previous subscription is released when a new one is set.
            var browseSubscription = new SerialDisposable();
            disposables.Add(browseSubscription);
            Action subscribeBrowse = () =>
            {
                browseSubscription.Disposable = View.BrowseAndBackup?
                    .Subscribe(_ =>
                    {
                        recentUploadsViewModel.BrowseAndBackupCommand.Execute(null);
                    });
            };

            // The first render happens before the subscriptions are set up. Each later collection
            // change is moved to the main-thread scheduler before the view is touched, and after
            // the refresh subscribeBrowse runs so the browse link follows the button that the
            // refresh created or removed.
            View.Refresh(recentUploadsViewModel);

            //VM properties
            Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                          h => recentUploadsViewModel.RecentUploads.CollectionChanged += h,
                          h => recentUploadsViewModel.RecentUploads.CollectionChanged -= h)
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(_ => { View.Refresh(recentUploadsViewModel); subscribeBrowse(); })
                      .WithScope(disposables);

            //CS events
            View.ViewRecentPhotos
                .Subscribe(_ =>
                {
                    // Runs with a null parameter on every click of the header link.
                    recentUploadsViewModel.ViewRecentPhotosCommand.Execute(null);
                })
                .WithScope(disposables);

            // Subscribes the browse button if the empty view exists right now; later refreshes
            // subscribe it again.
            subscribeBrowse();

            // Stored as _scope; disposing it ends the collection, link and browse subscriptions
            // together.
            return disposables;
        }
        #endregion

        /// <summary>
        /// Subscriptions are released before the view is disposed, so no later event reaches a
        /// disposed view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                View?.Dispose();
            }
            View = null;
            base.Dispose(disposing);
        }
    }
}
