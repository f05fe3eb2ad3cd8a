/*
 * Controller for the auto-connect prompt. It creates the AutoConnectView, installs it as the
 * controller's view, and routes the view's three button streams to the view model's commands. The
 * subscriptions are passed to _scope, which is disposed together with the view when the controller
 * is disposed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using AppKit;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public class AutoConnectViewController : NSViewController
    {
        private readonly CompositeDisposable _scope;
        private readonly AutoConnectWindowViewModel _viewModel;

        [NullGuard.ValidateNotNull]
        public AutoConnectViewController(AutoConnectWindowViewModel viewModel)
        {
            _viewModel = viewModel;
            _scope = new CompositeDisposable();
            // The typed View property hides the base one, so the same view is also assigned to
            // base.View for AppKit to display.
            View = new AutoConnectView(viewModel);
            // ReSharper disable once InconsistentNaming
            base.View = View;
            WireEvents();
        }

        public new AutoConnectView View { get; }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Event handler registration")]
        private void WireEvents()
        {
            View.ButtonStart.Subscribe(_ =>
            {
                // Copied before StartCommand runs, because OnStart branches on the view model's
                // IsOneTimeBackup.
                _viewModel.IsOneTimeBackup = View.IsOneTimeBackup;
                _viewModel.StartCommand.Execute(null); 
            }).WithScope(_scope);
            View.ButtonSkip.Subscribe(_ => _viewModel.CloseCommand.Execute(null)).WithScope(_scope);
            View.ButtonDoNotAskAgain.Subscribe(_ => { _viewModel.DontAskAgainCommand.Execute(null); }).WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose managed state (managed objects).
            if (disposing)
            {
                _scope.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
