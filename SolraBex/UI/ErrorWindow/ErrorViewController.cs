/*
 * Hosts an error view for the view model's transfer items and wires its buttons: Close closes the
 * window that contains the view, and Retry All runs the view model's command that retries errored
 * uploads. Both subscriptions live in one composite, so disposing the controller ends them before
 * the view itself is disposed.
 */
using System;
using System.Reactive.Disposables;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;

namespace Amazon.CloudDrive.UI.ErrorWindow
{
    public class ErrorViewController : NSViewController
    {
        private CompositeDisposable _scope;

        public ErrorViewController(ErrorWindowViewModel viewModel) : base()
        {
            Guard.NotNull(viewModel, nameof(viewModel));
            
            _scope = new CompositeDisposable();
            var view = new ErrorView<TransferItem>(viewModel, viewModel.TransferItems);

            View = view;
            
            view.CloseButtonClick.Subscribe(o => OnClose())
                .WithScope(_scope);

            view.RetryAllButtonClick.Subscribe(o => viewModel.RetryErroredUploadsCommand.Execute(null))
                .WithScope(_scope);
        }

        private void OnClose()
        {
            View.Window?.Close();
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope.Dispose();
                View?.Dispose();
            }

            _scope = null;
            base.Dispose(disposing);
        }
    }
}
