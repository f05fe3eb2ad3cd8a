/*
 * Mac login step that shows the login window on the main queue and blocks until the user finishes
 * signing in. It then marks the portal event handled and checks the account status. The window
 * controller is kept between calls and refreshed rather than recreated, and it is closed and
 * released only when the account is valid.
 */
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.StartupTasks;
using AppKit;
using CoreFoundation;
using Foundation;

namespace Amazon.CloudDrive.Login
{
    public class MacLoginTask : LoginTask
    {
        /// <summary>
        /// Set once login completes, so the window closing afterwards is not reported as the
        /// customer abandoning login.
        /// </summary>
        private bool _authenticated;
        private readonly Func<LoginWindowController> _loginWindowFactory;
        private LoginWindowController _loginWindowController;
        private readonly IAccountStatusValidator _accountStatusValidator;

        public MacLoginTask(IAuthService authService,
            IAppShutdown appShutdown,
            Func<LoginWindowController> loginWindowFactory,
            IObservable<ICloudDriveEvent> events,
            IAccountStatusValidator accountStatusValidator) : base(authService,
            appShutdown, events, accountStatusValidator)
        {
            _loginWindowFactory = loginWindowFactory ?? throw new ArgumentNullException(nameof(loginWindowFactory));
            _accountStatusValidator = accountStatusValidator ?? throw new ArgumentNullException(nameof(accountStatusValidator));
        }

        protected override async Task<bool> ShowAuthPortal(ShowAuthPortalEventArgs e)
        {
            // Carries the login result from the main-queue block back to this method.
            var loginCompletionTask = new TaskCompletionSource<AuthPortalResult>();
            
            // Ensure we show the login window on the Main Thread
            DispatchQueue.MainQueue.DispatchAsync(async () =>
            {
                // ShowDockIcon, otherwise window key will not make the window Key
                // this is not required in dev, since it was already shown due to
                // debugging.
                _authenticated = false;
                // A controller left from an earlier attempt, such as one whose account was
                // invalid, is refreshed and shown again.
                if (_loginWindowController == null)
                    _loginWindowController = _loginWindowFactory();
                else _loginWindowController.Refresh();

                NSApplication.SharedApplication.ShowDockIcon();

                _loginWindowController.ShowWindow(null);
                _loginWindowController.Window.MakeKeyWindow();
                _loginWindowController.Window.Center();

                App.AddBusinessMetric(BusinessMetrics.LoginScreenOpen);
                App.AddHealthMetric(HealthMetrics.WindowOpened.Login);
                
                // Track when the user close the window prematurely
                _loginWindowController.Window.WillClose += (sender, args) =>
                {
                    if (_authenticated) return;
                    CustomerClosedWindow();
                };

                var authenticationResults = await _loginWindowController.LoginCompletion();
                // Success is flagged before the source is completed, which keeps the later
                // programmatic close from reaching CustomerClosedWindow.
                _authenticated = true;
                loginCompletionTask.TrySetResult(authenticationResults);
            });
            
            // Blocks the calling thread until the main-queue block completes the source, so this
            // method has to run off the main queue.
            var authPortalResult = loginCompletionTask.Task.Result;

            e.SetHandled(authPortalResult);
            
            var externalValidatorAccountInfo = await _accountStatusValidator.ValidateAccountStatus();
            var isAccountValid = _accountStatusValidator.IsAccountValid(externalValidatorAccountInfo);

            // When the account is invalid, the window and its controller stay in place for the
            // next attempt.
            if (isAccountValid)
            {
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    // Closing happens on the main queue because it touches AppKit objects.
                    _loginWindowController.Close();
                    _loginWindowController = null;
                });
            }
            
            return isAccountValid;
        }
    }
}
