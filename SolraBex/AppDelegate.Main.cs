/*
 * Runs the macOS application lifecycle for the app delegate. At launch it parses the process
 * arguments into a StartupContext and may print the version and exit. It then waits on a running
 * installer, resets or checks the crash-frequency counter, initializes App and uses the current
 * Apple event to refine the startup source. It registers power, recovery and GURL URL handlers,
 * sets accessory activation, emits launch metrics and runs StartupTaskManager last. Reopen
 * requests, which are honoured only after StartupTaskManager.HasRun, build a fresh context and run
 * ExternalStartupTaskManager on the thread pool. Termination is allowed only while
 * App.ShuttingDown is set or the current event is 'quit'.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using AppKit;

using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Url;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.StartupTasks;

using CoreGraphics;

using Foundation;

using NullGuard;

using Serilog;
using Serilog.Events;

using Splat;

namespace Amazon.CloudDrive
{
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Four-character Apple event keyword kept as text; Keyword below packs it into the numeric
        /// form that AppKit expects.
        /// </summary>
        private const string KeyDirectObject = "----"; // Aevt
        /// <summary>
        /// Each character fills one byte, with the first character most significant, so "----"
        /// (each '-' is 0x2D) becomes 0x2D2D2D2D; HandleGetURLEvent uses it to read the URL
        /// parameter.
        /// </summary>
        private static readonly uint Keyword = ((uint)KeyDirectObject[0]) << 24
                                               | ((uint)KeyDirectObject[1]) << 16
                                               | ((uint)KeyDirectObject[2]) << 8
                                               | (uint)KeyDirectObject[3];

        public override void DidFinishLaunching(NSNotification notification)
        {
            StartupContext startupArguments = StartupContext.Parse(NSProcessInfo.ProcessInfo.Arguments);

            // The version flag prints and exits before App.Init, so no logging, handlers or
            // metrics are set up on that path.
            if (startupArguments.ShowVersion)
            {
                AppInfo appInfo = new AppInfo();
                Console.WriteLine(appInfo.Version);
                System.Environment.Exit(0);
            }

            // Launches started by an install or an update skip this check; every other launch may
            // block for up to about five seconds, or end the process.
            if (
                startupArguments.StartupSource != AppStartupFlags.Installed
                && startupArguments.StartupSource != AppStartupFlags.Updated
            )
            {
                KillThisInstanceIfUpdaterIsRunning();
            }

            // This runs before the crash-frequency check below, so for any source other than None
            // or Restart that check starts from a cleared counter.
            if (
                startupArguments.StartupSource != AppStartupFlags.None
                && startupArguments.StartupSource != AppStartupFlags.Restart
            )
            {
                App.DeleteCrashFrequencyCounter();
            }

            // Runs before App.Init; when the limit is hit, OnCrashingTooFrequently shows its
            // warning and unregisters recovery and restart.
            App.KillThisInstanceIfCrashedTooFrequently(this.OnCrashingTooFrequently);
            App.Init(startupArguments);

            NSAppleEventDescriptor appleEvent = NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent;
            // App.Init has already received startupArguments, so switching to AutoStart here
            // reaches only the later logging, the session metric and StartupTaskManager.Run.
            if (appleEvent != null && (uint)appleEvent.EventID == (0x6f617070 /*'oapp'*/))
            {
                App.Logger.Information(appleEvent.Description);
                var origin = appleEvent.ParamDescriptorForKeyword("prdt".GetAppleEventEnumCodeValue());
                if (origin != null && origin.EnumCodeValue() == "lgit".GetAppleEventEnumCodeValue())
                {
                    startupArguments.StartupSource = AppStartupFlags.AutoStart;
                }
            }

            // The argument array is wrapped in object[] so it is logged as one property; passed
            // bare, the string[] would be spread over the params array.
            App.Logger.Information("commandline {args}", new object[] { NSProcessInfo.ProcessInfo.Arguments });
            App.Logger.Information("startup source: {source}", startupArguments.StartupSource);

            App.RegisterActionsForPowerStateChanges();
            App.RegisterApplicationRecoveryAndRestart();
            App.PrepareNativeCrashLogsForUpload();

            this.PrepareForStartupTasks();

            // The selector string must match the Export attribute on HandleGetURLEvent, or the
            // GURL event would reach no method.
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(
                this,
                new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:"),
                /* GURL */ (AEEventClass)0x4755524C,
                /* GURL */ (AEEventID)0x4755524C
            );
            App.AddHealthMetric(HealthMetrics.App.Launched);
            App.AddBusinessMetric(BusinessMetrics.AppLaunched);
            App.AddSessionStartBusinessMetric(startupArguments);
            // Runs after every handler and metric is in place; its HasRun flag is what lets
            // ApplicationShouldHandleReopen proceed.
            StartupTaskManager.Run(startupArguments);
        }

        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            // Returns false while the launch startup tasks have not run, so early reopen requests
            // do nothing here.
            if (!StartupTaskManager.HasRun)
            {
                return false;
            }

            // An empty argument array gives a default context, which is then marked as a reopen.
            StartupContext args = StartupContext.Parse(new string[0]);
            args.Reopen = true;

            NSAppleEventDescriptor appleEvent = NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent;
            // A disp parameter on the event itself gives TrayActive; one nested under prdt gives
            // TrayInactive; if neither is present, or there is no current event, the source is
            // None.
            var origin = appleEvent?.ParamDescriptorForKeyword("disp".GetAppleEventEnumCodeValue());
            if (origin != null)
            {
                args.StartupSource = AppStartupFlags.TrayActive;
            }
            else
            {
                origin = appleEvent?.ParamDescriptorForKeyword("prdt".GetAppleEventEnumCodeValue())
                    ?.ParamDescriptorForKeyword("disp".GetAppleEventEnumCodeValue());
                if (origin != null)
                {
                    args.StartupSource = AppStartupFlags.TrayInactive;
                }
                else
                {
                    args.StartupSource = AppStartupFlags.None;
                }
            }

            App.BootstrapStartup(args);
            App.Logger.Information("ApplicationShouldHandleReopen startup source: {source}", args.StartupSource);

            // Tasks run on the thread pool and true is returned at once, without waiting for them.
            Task.Run(() => ExternalStartupTaskManager.Run(args));
            return true;
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            // Returning false keeps the accessory app alive after its last window closes.
            return false;
        }

        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            NSAppleEventDescriptor appleEvent = NSAppleEventManager.SharedAppleEventManager.CurrentAppleEvent;
            // For example, a terminate request with no current Apple event gets Cancel unless
            // App.ShuttingDown is already set.
            var isTermination = App.ShuttingDown ||
                (appleEvent != null && (uint)appleEvent.EventID == (0x71756974 /*'quit'*/));

            if (isTermination)
            {
                return NSApplicationTerminateReply.Now;
            }
            else
            {
                return NSApplicationTerminateReply.Cancel;
            }
        }

        public override void WillTerminate(NSNotification notification)
        {
            App.AddBusinessMetric(BusinessMetrics.SessionStop);
            App.AddHealthMetric(HealthMetrics.App.Exited);

            NSUserNotificationCenter.DefaultUserNotificationCenter.RemoveAllDeliveredNotifications();

            App.UnregisterApplicationRecoveryAndRestart();
        }

        [Export("handleGetURLEvent:withReplyEvent:")]
        private void HandleGetURLEvent(NSAppleEventDescriptor descriptor, NSAppleEventDescriptor replyEvent)
        {
            // Reads the event's direct-object parameter through the packed Keyword; its string
            // value is the URL that gets routed.
            var url = descriptor.ParamDescriptorForKeyword(AppDelegate.Keyword).StringValue;

            // If no IUrlRouter is registered, the null-conditional skips the whole chain and the
            // URL is not routed; the continuation runs only on fault and logs the failing URL.
            Locator.Current.GetService<IUrlRouter>()?.Route(url).ContinueWith(
                t =>
                {
                    if (t.Exception != null) { App.Logger.Error(t.Exception, "Url router failed to execute '" + url + "'"); }
                },
                TaskContinuationOptions.OnlyOnFaulted
            );
        }

        private void PrepareForStartupTasks()
        {
            NSUserDefaults.StandardUserDefaults.SetBool(false, "NSConstraintBasedLayoutVisualizeMutuallyExclusiveConstraints");
            NSApplication.SharedApplication.DisableRelaunchOnLogin();
            // Accessory policy runs the app with no Dock icon and no menu bar of its own.
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Accessory;
        }

        private void OnCrashingTooFrequently()
        {
            var dialogService = new DialogService();
            // Wait blocks until the warning completes, so recovery and restart are unregistered
            // only after that.
            dialogService.ShowWarning(
                Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_crashfrequency_kill_title,
                Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_crashfrequency_kill_message
            ).Wait();
            App.UnregisterApplicationRecoveryAndRestart();
        }

        private void KillThisInstanceIfUpdaterIsRunning()
        {
            // Allow some time for installer to exit
            for (var i = 0; i < 50; i++)
            {
                var updaterIsRunning = NSRunningApplication.GetRunningApplications("com.amazon.clouddrive.mac.installer").Length > 0;
                if (!updaterIsRunning)
                {
                    return;
                }
                else
                {
                    Thread.Sleep(100);
                }
            }

            Console.WriteLine("Terminating Amazon Photos because the installer is running");
            // Kill ends the process at once, so WillTerminate and its metrics do not run on this
            // path.
            Process.GetCurrentProcess().Kill();
        }
    }
}
