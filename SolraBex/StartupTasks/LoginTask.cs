/*
 * Base for sign-in at startup: subclasses supply ShowAuthPortal, which displays the sign-in portal
 * and reports whether the account ended up usable. InternalRun renews the access token while
 * listening for the auth service's request to show the portal. It repeats until the portal yields
 * true or is never shown, signing out after each false result. It then records the sign-in dwell
 * time and subscribes to events, so that a CustomerSettingsAvailableEvent records login metrics
 * and disposes the subscription. Subclasses call CustomerClosedWindow when the user gives up; it
 * records abandonment and quits the app.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Serilog.Events;

namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class LoginTask : StartupTask
    {
        private readonly IAuthService _authService;
        private readonly IAppShutdown _appShutdown;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IAccountStatusValidator _accountStatusValidator;
        private IDisposable _subscription;

        protected LoginTask(IAuthService authService,
                            IAppShutdown appShutdown,
                            IObservable<ICloudDriveEvent> events,
                            IAccountStatusValidator accountStatusValidator)
        {
            _authService = authService;
            _appShutdown = appShutdown;
            _events = events;
            _accountStatusValidator = accountStatusValidator;
        }

        protected abstract Task<bool> ShowAuthPortal(ShowAuthPortalEventArgs e);

        protected override async Task InternalRun(StartupContext args)
        {
            var stopwatch = Stopwatch.StartNew();

            var validAccountStatus = true;

            do
            {
                // A fresh completion source on each pass carries the portal's result out of the
                // subscription callback and back to this loop.
                var tcs = new TaskCompletionSource<bool>();

                using (_authService.ShowingAuthPortal
                    .Do(obj =>
                    {
                        // Once set, CustomerWasShownLoginWindow stays true for later passes and
                        // for the login metrics, since nothing here resets it.
                        args.CustomerWasShownLoginWindow = true;
                    })
                    .Subscribe(async e =>
                    {
                        validAccountStatus = false;
                        tcs.SetResult(await ShowAuthPortal(e));
                    }))
                {
                    await _authService.RenewAccessTokenAsync()
                        .ConfigureAwait(false);
                }

                // If the portal was never shown, validAccountStatus keeps its initial true and the
                // loop ends after a single pass.
                if (args.CustomerWasShownLoginWindow) //if we didn't ever show it, the account must have been valid
                {
                    var result = await tcs.Task;
                    validAccountStatus = result;

                    if (!validAccountStatus)
                    {
                        await _accountStatusValidator.SignOut(false);
                    }

                }
            } while (!validAccountStatus);

            stopwatch.Stop();
            App.AddBusinessMetric(BusinessMetrics.SignInDwellTime, stopwatch.ElapsedMilliseconds, eventTag: "sign-in");

            _subscription = _events
                .OfType<CustomerSettingsAvailableEvent>()
                .Subscribe(o => AddCustomerLoginMetric(args));
        }

        protected void AddCustomerLoginMetric(StartupContext args)
        {
            if (args.CustomerWasShownLoginWindow)
            {
                App.AddBusinessMetric(BusinessMetrics.LoginSuccess);
                App.AddHealthMetric(HealthMetrics.Startup.LoginSuccess);
            }

            // Disposing here ends the event subscription once the metrics have been handled, so
            // login success is counted once per run.
            _subscription?.Dispose();
        }

        protected void CustomerClosedWindow()
        {
            App.AddBusinessMetric(BusinessMetrics.OnboardingAbandoned, eventTag: "sign-in");
            _appShutdown.Quit();
        }
    }
}
