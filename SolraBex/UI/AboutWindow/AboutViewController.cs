/*
 * Hosts an AboutView and turns its click streams into commands: closing the window, opening the
 * terms, privacy and third-party license links, and sending logs. The view is created in the
 * constructor and its streams are subscribed at once. Every subscription is handed to one
 * CompositeDisposable, which Dispose releases along with the view. Log sending is guarded so that
 * only one upload runs at a time, and the spinner is shown while it runs.
 */
using Amazon.CloudDrive.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Commands;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    public class AboutViewController : NSViewController
    {
        /// <summary>
        /// Collects the subscriptions made in WireEvents so that Dispose can end them in one call.
        /// </summary>
        private CompositeDisposable _scope;
        /// <summary>
        /// True while an upload is being awaited; any click made during that time returns at once.
        /// </summary>
        private bool _sendingLogs;


        public AboutViewController(AboutViewModel viewModel)
        {
            viewModel.ThrowIfNull(nameof(viewModel));

            // Set before Initialize because WireEvents reads the typed View property, which casts
            // base.View to AboutView.
            base.View = new AboutView(viewModel);
            _scope = new CompositeDisposable();
            Initialize();
        }

        public bool ViewClosing { get; set; }

        protected void Initialize()
        {
            WireEvents();
        }

        private void WireEvents()
        {
            View.CloseButton
                .Subscribe(_ => UIExtensions.CreateCommand<CloseAboutWindowCommand>().Execute(null)) 
                .WithScope(_scope);

            View.TermsOfUseLink
                .Subscribe(_ => 
                    UIExtensions.CreateCommand<LaunchCloudDriveTermsOfUseLinkCommand>().Execute(null)) 
                .WithScope(_scope);

            View.PrivacyNoticeLink
                .Subscribe(_ =>
                    UIExtensions.CreateCommand<LaunchCloudDriveLinkCommand>().Execute(CloudDriveLink.PrivacyNotice))
                .WithScope(_scope);

            View.ThirdPartyLicenesLink
                .Subscribe(_ =>
                    UIExtensions.CreateCommand<LaunchCloudDriveLinkCommand>().Execute(CloudDriveLink.ThirdPartyLicenses))
                .WithScope(_scope);

            // The async lambda becomes an async void handler, so an exception thrown by the upload
            // is caught here; otherwise it would escape to the synchronisation context.
            View.SendLogsButton
                .Subscribe(async _ =>
                {
                    try
                    {
                        await OnSendLogsButtonPressed();
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Error(ex, "Failed to send logs");
                    }
                })
                .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }

        public new AboutView View => (AboutView)base.View;

        private async System.Threading.Tasks.Task OnSendLogsButtonPressed()
        {
            if(_sendingLogs)
            {
                return;
            }

            try
            {
                _sendingLogs = true;

                View.ToggleSpinner(true);

                // Cast to reach ExecuteAsync; awaiting it keeps the spinner running until the
                // upload finishes.
                var sendLogsCommand = (SendLogsCommand)UIExtensions.CreateCommand<SendLogsCommand>();
                await sendLogsCommand.ExecuteAsync();
            }
            finally
            {
                // Runs on success or failure, so the flag is cleared and the spinner stopped
                // before any exception reaches the catch in WireEvents.
                _sendingLogs = false;
                View.ToggleSpinner(false);
            }
        }
    }
}
