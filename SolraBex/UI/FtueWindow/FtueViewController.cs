/*
 * Hosts the onboarding view and connects it to the view model: page changes redraw the view, and
 * footer button clicks run the current page's actions. All three subscriptions are collected in
 * one CompositeDisposable, which Dispose releases along with the view.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueViewController : NSViewController
    {
        private CompositeDisposable _scope;
        private readonly FtueWindowViewModel _viewModel;

        public FtueViewController(FtueWindowViewModel viewModel) : base()
        {
            Guard.ArgNotNull(viewModel, nameof(viewModel));

            _viewModel = viewModel;
            View = new FtueView();
            // The View property hides the base one to expose the typed FtueView; assigning
            // base.View as well makes AppKit use the same instance.
            base.View = View;
            WireEvents();
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Change notifications are moved to the main thread before the view is touched.
            _viewModel.State.ObservableForPropertyValue(x => x.Page)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => View.UpdateState(_viewModel))
                .WithScope(_scope);

            View.OnPrimaryActionInvoked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _viewModel.State.OnPrimaryAction())
                .WithScope(_scope);

            View.OnSecondaryActionInvoked
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _viewModel.State.OnSecondaryAction())
                .WithScope(_scope);
        }

        public new FtueView View { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                View?.Dispose();
            }

            _scope = null;

            base.Dispose(disposing);
        }
    }
}
