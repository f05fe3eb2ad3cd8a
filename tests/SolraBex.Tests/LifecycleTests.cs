/*
 * Exercises the app's start and lifecycle inside one test process. It covers argument parsing into
 * StartupContext, URL routing, quit and power events through the app delegate, crash logging with
 * its crash-frequency counter, command-line uploads, reopen, sign-out, and a crash-loop guard run
 * in a separate built process. Most tests call Start first and read health or business metric
 * counts from the metrics database before and after an action, then compare the difference.
 * WithDelegate and Replacing swap global state (the application delegate, the registered restart
 * and shutdown services) for one run and put it back in finally, so tests sharing the process find
 * the app as they left it. Tests needing the server share LifecycleHosts through the xUnit class
 * fixture, and SignedIn signs in once until the sign-out test clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.StartupTasks;
using AppKit;
using Foundation;
using Serilog.Events;
using Xunit;
using App = Amazon.CloudDrive.App;
using Crash = Amazon.CloudDrive.HealthMetrics.Crash;

namespace SolraBex.Tests
{
    /// <summary>The stand-in server for the upload job's hosts; the customer signs in once per run.</summary>
    public sealed class LifecycleHosts : IDisposable
    {
        /// <summary>
        /// One server per test class, shared through the class fixture; SignedIn writes its Url
        /// into the settings file for every service host.
        /// </summary>
        public readonly StandInServer Server = new StandInServer();
        /// <summary>
        /// Set by SignedIn after a token renewal succeeds and cleared by the sign-out test, whose
        /// sign-out deletes the refresh token, so the next test signs in again instead of relying
        /// on a token that is gone.
        /// </summary>
        public bool SignedIn;
        public void Dispose() => Server.Dispose();
    }

    /// <summary>The app's lifecycle (upload path, URL, quit, sleep/wake, crashes) and the argument rules the start rests on.</summary>
    public class LifecycleTests : IClassFixture<LifecycleHosts>
    {
        readonly LifecycleHosts _hosts;

        public LifecycleTests(LifecycleHosts hosts) => _hosts = hosts;

        /// <summary>
        /// Static so power-state handlers are registered once per process rather than once per
        /// test, keeping SleepWakeAndPowerOff's expectation of exactly one more suspend metric per
        /// sleep notification.
        /// </summary>
        static bool _powerObserved;

        /// <summary>The app as its start builds it (App.Init), in testing mode (metrics written to the metrics DB), as the other test classes start it.</summary>
        static void Start()
        {
            // App.Init builds the container only when none exists yet, while BootstrapStartup runs
            // on every call so the testing context (metrics to the database, a crash ends the run)
            // replaces whatever context an earlier test left, such as the reopen test's.
            if (App.DependencyLocator == null)
            {
                App.Init(StartupContext.Parse(new[] { "--source-testing" }));
            }
            App.BootstrapStartup(StartupContext.Parse(new[] { "--source-testing" }));
            if (!_powerObserved)
            {
                App.RegisterActionsForPowerStateChanges();
                _powerObserved = true;
            }
        }

        /// <summary>
        /// Counts every matching health metric stored so far, so callers take a count before the
        /// action and expect it plus one afterwards rather than an absolute number.
        /// </summary>
        static int Count(string metric, string counter) =>
            Locator.Current.GetService<IMetricsDatabase>().GetAllHealthMetrics().Count(m => m.Metric == metric && m.Counter == counter);

        /// <summary>
        /// A null tag matches metrics with any tag.
        /// </summary>
        static int CountBusiness(string name, string tag = null) =>
            Locator.Current.GetService<IMetricsDatabase>().GetAllBusinessMetrics().Count(m => m.EventName == name && (tag == null || m.EventTag == tag));

        /// <summary>
        /// Polls every 20 ms for up to 5 seconds, then evaluates the condition once more inside the
        /// assert, so a condition that turns true right at the deadline still passes.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var sw = Stopwatch.StartNew();
            while (!condition() && sw.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>Runs with the app's delegate in place and a delivered notification; afterwards the app runs on.</summary>
        static void WithDelegate(Action<AppDelegate> run)
        {
            var application = NSApplication.SharedApplication;
            var previous = application.Delegate;
            var appDelegate = new AppDelegate();
            application.Delegate = appDelegate;
            // The delivered notification is a marker: Terminated reads an empty delivered list as
            // the app's termination path having run.
            NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(new NSUserNotification { Title = "t" });
            try
            {
                run(appDelegate);
            }
            finally
            {
                // Restoring the previous delegate, clearing ShuttingDown and removing the
                // notifications lets later tests start with the app running and no stale marker.
                application.Delegate = previous;
                App.ShuttingDown = false;
                NSUserNotificationCenter.DefaultUserNotificationCenter.RemoveAllDeliveredNotifications();
            }
        }

        /// <summary>
        /// Also true outside WithDelegate, where nothing has been delivered, so it is only
        /// meaningful inside a WithDelegate run.
        /// </summary>
        static bool Terminated => NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.Length == 0;

        /// <summary>Replaces the app's registered T (a collaborator that would end or relaunch this process) for one run.</summary>
        static void Replacing<T>(T standIn, Action run)
        {
            // Keeps the registered instance so finally can register it again even if run throws;
            // the later registration for a type is the one GetService returns.
            var real = Locator.Current.GetService<T>();
            Locator.CurrentMutable.Register(() => standIn, typeof(T));
            try
            {
                run();
            }
            finally
            {
                Locator.CurrentMutable.Register(() => real, typeof(T));
            }
        }

        /// <summary>
        /// One object stands in for restart, shutdown and a Serilog sink, so a single list records
        /// all their calls in the order they happened; Restart with arguments records, for example,
        /// "restart --source-autostart".
        /// </summary>
        sealed class Recorder : IAppRestart, IAppShutdown, Serilog.Core.ILogEventSink
        {
            public readonly List<string> Calls = new List<string>();
            public void Restart() => Calls.Add("restart");
            public void Restart(params string[] additionalArgs) => Calls.Add("restart " + string.Join(" ", additionalArgs));
            public void Quit() => Calls.Add("quit");
            public void Kill() => Calls.Add("kill");
            public void Sleep() => Calls.Add("sleep");
            public void Emit(Serilog.Events.LogEvent e) => Calls.Add(e.RenderMessage());
        }

        [Theory]
        [InlineData("--source-autoplay -u /tmp/x", AppStartupFlags.AutoPlay, LogEventLevel.Information, CrashSetting.RestartApp)]
        [InlineData("--source-AutoStart --log=debug --crash-show --crash-exit", AppStartupFlags.AutoStart, LogEventLevel.Debug, CrashSetting.ShowCrash | CrashSetting.ExitApp)]
        [InlineData("--crash-exit --crash-show --crash-restart --log=w --log=bogus", AppStartupFlags.None, LogEventLevel.Warning, CrashSetting.ShowCrash)]
        [InlineData("--source-restart --source-autostart", AppStartupFlags.AutoStart, LogEventLevel.Information, CrashSetting.RestartApp)]
        [InlineData("--source-autostart --signout", AppStartupFlags.RestartFromSignout, LogEventLevel.Information, CrashSetting.RestartApp)]
        [InlineData("--crash-exit --source-autostart", AppStartupFlags.AutoStart, LogEventLevel.Information, CrashSetting.ExitApp)]
        [InlineData("--source-testing", AppStartupFlags.Testing, LogEventLevel.Debug, CrashSetting.ExitApp)]
        [InlineData("--source-unknown --whatever", AppStartupFlags.None, LogEventLevel.Information, CrashSetting.RestartApp)]
        public void ArgumentLinesGiveTheStartupFlags(string line, AppStartupFlags source, LogEventLevel level, CrashSetting crash)
        {
            // Traced cases: "--log=w --log=bogus" stays at Warning, and "--crash-exit --crash-show
            // --crash-restart" yields ShowCrash alone, whereas "--crash-show --crash-exit" yields
            // ShowCrash with ExitApp; "--source-restart --source-autostart" yields AutoStart; only
            // --source-testing turns on WriteMetricsToDatabase, with Debug and ExitApp.
            var context = StartupContext.Parse(line.Split(' '));
            Assert.Equal(source, context.StartupSource);
            Assert.Equal(level, context.LogLevel);
            Assert.Equal(crash, context.CrashSetting);
            Assert.Equal(source == AppStartupFlags.Testing, context.WriteMetricsToDatabase);
            // Only the autoplay line carries "-u ", so it alone expects /tmp/x as the upload path.
            Assert.Equal(line.Contains("-u ") ? "/tmp/x" : null, context.UploadPath);
        }

        [Theory]
        [InlineData("--enable=sync", AppMode.Sync, false)]
        [InlineData("--enable=sync --enable=nonsense", AppMode.None, true)]
        [InlineData("", AppMode.None, true)]
        public void EnableChoosesTheAppModeAndOnboarding(string line, AppMode mode, bool photoOnboarding)
        {
            // RemoveEmptyEntries turns the empty line into no arguments instead of one empty one.
            // A single --enable=sync gives Sync without photo onboarding, and adding an unknown
            // --enable value drops the mode back to None and brings onboarding back.
            var context = StartupContext.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(mode, context.Enable);
            Assert.Equal(photoOnboarding, context.ShowPhotoOnboarding);
        }

        [Fact]
        public void TheInstallerQuitUrlQuitsTheApp()
        {
            Start();
            // Taken before the URL arrives so the last check can expect exactly one more Quit
            // count.
            var quits = Count(nameof(HealthMetrics.InstallerUrlHandler), nameof(HealthMetrics.InstallerUrlHandler.Quit));
            WithDelegate(appDelegate =>
            {
                // As DidFinishLaunching registers it, then the OS delivers the URL.
                NSAppleEventManager.SharedAppleEventManager.SetEventHandler(appDelegate,
                    new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:"), AEEventClass.Internet, AEEventID.GetUrl);
                // A get-URL Apple event like the one the system sends, with the quit URL attached
                // below in mixed case, which the router still sends to the installer's quit
                // handler.
                var get = NSAppleEventDescriptor.AppleEventWithEventClass(AEEventClass.Internet, AEEventID.GetUrl, null, 0, 0);
                get.SetParamDescriptorforKeyword(NSAppleEventDescriptor.DescriptorWithString("AmazonPhotos://Installer/Quit"), 0x2d2d2d2d);
                NSAppleEventManager.SharedAppleEventManager.DeliverEvent(get);
                // Termination follows the event asynchronously, so both the marker's removal and
                // the metric are waited for rather than checked at once.
                WaitFor(() => Terminated);
                Assert.True(App.ShuttingDown);
                WaitFor(() => Count(nameof(HealthMetrics.InstallerUrlHandler), nameof(HealthMetrics.InstallerUrlHandler.Quit)) == quits + 1);
            });
        }

        [Theory]
        [InlineData("amazonphotos://installer/update", nameof(HealthMetrics.UrlRouter.EventNotFound))]
        [InlineData("amazonphotos://installer/quit/", nameof(HealthMetrics.UrlRouter.EventNotFound))]
        [InlineData("amazonphotos://updater/quit", nameof(HealthMetrics.UrlRouter.HandlerNotFound))]
        [InlineData("https://installer/quit", nameof(HealthMetrics.UrlRouter.BadRequest))]
        [InlineData("amazonphotos://installer/quit/now", nameof(HealthMetrics.UrlRouter.BadRequest))]
        public void OtherUrlsAreCountedAndTheAppRunsOn(string url, string counter)
        {
            Start();
            // Cases: an unknown event or a trailing slash gives EventNotFound, an unknown host
            // gives HandlerNotFound, and a wrong scheme or an extra path segment gives BadRequest.
            var before = Count(nameof(HealthMetrics.UrlRouter), counter);
            WithDelegate(_ =>
            {
                // Calls the router directly and blocks on it, so the counter is read only after
                // routing has finished and no Apple event handler is needed.
                Locator.Current.GetService<Amazon.CloudDrive.Infrastructure.Url.IUrlRouter>().Route(url).Wait();
                Assert.Equal(before + 1, Count(nameof(HealthMetrics.UrlRouter), counter));
                Assert.False(Terminated);
                Assert.False(App.ShuttingDown);
            });
        }

        [Fact]
        public void OnlyAQuitEventEndsTheApp()
        {
            Start();
            var stops = CountBusiness(nameof(BusinessMetrics.SessionStop));
            WithDelegate(_ =>
            {
                // Terminate alone leaves the marker in place; only the core quit Apple event below
                // ends the app and records one SessionStop.
                NSApplication.SharedApplication.Terminate(null);
                Assert.False(Terminated);
                NSAppleEventManager.SharedAppleEventManager.DeliverEvent(
                    NSAppleEventDescriptor.AppleEventWithEventClass(AEEventClass.Core, AEEventID.QuitApplication, null, 0, 0));
                Assert.True(Terminated);
                Assert.Equal(stops + 1, CountBusiness(nameof(BusinessMetrics.SessionStop)));
            });
        }

        [Fact]
        public void SleepWakeAndPowerOff()
        {
            Start();
            var suspends = CountBusiness(nameof(BusinessMetrics.SessionSuspend));
            WithDelegate(_ =>
            {
                // The suspend is checked without waiting, so the sleep notification records it
                // while it is being posted, and the app keeps running.
                NSWorkspace.Post(NSWorkspace.WillSleepNotification);
                Assert.Equal(suspends + 1, CountBusiness(nameof(BusinessMetrics.SessionSuspend)));
                Assert.False(Terminated);

                // A real relaunch would replace this process: the app's IAppRestart is replaced here.
                var recorder = new Recorder();
                // Waking relaunches through IAppRestart with --source-autostart; the recorder
                // takes that call so this test process survives it.
                Replacing<IAppRestart>(recorder, () => NSWorkspace.Post(NSWorkspace.DidWakeNotification));
                Assert.Equal(new[] { "restart --source-autostart" }, recorder.Calls);
                // The relaunch's arguments parse as AutoStart, because --source-autostart wins
                // over --source-restart.
                Assert.Equal(AppStartupFlags.AutoStart, StartupContext.Parse(new[] { "--source-restart", "--source-autostart" }).StartupSource);

                NSWorkspace.Post(NSWorkspace.WillPowerOffNotification);
                // Power-off ends the app asynchronously, hence the wait.
                WaitFor(() => Terminated);
            });
        }

        [Theory]
        [InlineData(Crash.App, CrashSetting.RestartApp, "restart")]
        [InlineData(Crash.Foreground, CrashSetting.ExitApp, "kill")]
        [InlineData(Crash.SuperSocket, CrashSetting.ExitApp, null)]
        public void ACrashIsWrittenCountedAndEndsTheApp(Crash type, CrashSetting setting, string end)
        {
            Start();
            // The app's own sinks (another test class may have set a logger of its own).
            App.BootstrapLogger();
            // Seeds the counter as "ticks:count" at the current time with count 3, far from the
            // ten-crash limit, so a counted crash leaves ":4".
            File.WriteAllText(Constants.CrashFrequencyPath, $"{DateTimeOffset.UtcNow.Ticks}:3");
            var message = "crash " + Guid.NewGuid();
            var recorder = new Recorder();
            try
            {
                // The nested replacements send WriteCrashLog's restart or kill to the recorder and
                // are restored in reverse. Cases: App with RestartApp restarts, Foreground with
                // ExitApp kills, and SuperSocket with ExitApp makes no call and leaves the counter
                // at ":3".
                Replacing<IAppRestart>(recorder, () => Replacing<IAppShutdown>(recorder, () =>
                    App.WriteCrashLog(type, new InvalidOperationException(message), "test", setting)));

                Assert.Equal(end == null ? new string[0] : new[] { end }, recorder.Calls);
                Assert.EndsWith(end == null ? ":3" : ":4", File.ReadAllText(Constants.CrashFrequencyPath));
                // Finds the log by a message unique to this run, so crash logs left by other runs
                // cannot match.
                Assert.Contains(Directory.GetFiles(Constants.CrashLogsPath), f => File.ReadAllText(f).Contains(message));
            }
            finally
            {
                // Removed so later tests and later starts do not read a raised crash count.
                File.Delete(Constants.CrashFrequencyPath);
            }
        }

        /// <summary>
        /// Counts Kill calls instead of ending the test process.
        /// </summary>
        sealed class Helper : CrashFrequencyHelper
        {
            public int Kills;
            public override void Kill() => Kills++;
        }

        [Theory]
        [InlineData(0, "10", true)]
        [InlineData(0, "9", false)]
        [InlineData(-6, "12", false)]
        [InlineData(0, "x", false)]
        public void TenCrashesWithinFiveMinutesStopTheNextStart(int minutes, string count, bool killed)
        {
            Directory.CreateDirectory(Constants.CrashLogsPath);
            var helper = new Helper();
            // SetContents produces the "ticks:count" format with a timestamp shifted by the case's
            // minutes; only its ticks are kept, joined with the case's count.
            helper.SetContents(DateTimeOffset.UtcNow.AddMinutes(minutes), 0);
            File.WriteAllText(Constants.CrashFrequencyPath, helper.GetContents().Split(':')[0] + ":" + count);
            var warned = false;
            try
            {
                // Cases: 10 crashes now is killed and warned once; 9 is not; 12 from six minutes
                // ago lies outside the five-minute window; "x" does not parse. The increment then
                // gives 10 from 9, 11 from a killing 10, and 1 otherwise.
                helper.KillThisInstanceIfCrashedTooFrequently(() => warned = true);
                Assert.Equal(killed ? 1 : 0, helper.Kills);
                Assert.Equal(killed, warned);
                // A stale or broken counter starts again at 1.
                Assert.Equal(count == "9" ? 10 : killed ? 11 : 1, helper.IncrementCrashFrequencyCounter());
            }
            finally
            {
                // Clears the counter so the app's next start and other tests begin without
                // recorded crashes.
                helper.DeleteContents();
            }
        }

        /// <summary>The app started (Start) with every service host at the stand-in server, and the customer signed in there once per run.</summary>
        async System.Threading.Tasks.Task SignedIn()
        {
            // The settings file is written before Start so the app loads these hosts, and the
            // refresh token is deleted so that sign-in goes through the login window.
            var url = _hosts.Server.Url;
            if (!_hosts.SignedIn)
            {
                Directory.CreateDirectory(Constants.LocalStoragePath);
                var hosts = new[] { "CloudDriveDiscoveryUrl", "TokenServiceUrl", "SettingsCdnUrl", "KillSwitchUrl", "DownloadsUrl", "UpdatesUrl",
                    "InstallerUrl", "DetLogsUrl", "DeviceMetricsUrl", "CrashReportsUrl", "ReleaseNotesUrl" };
                File.WriteAllText(Path.Combine(Constants.LocalStoragePath, "app-settings.json"), "{" + string.Join(",", hosts.Select(h => $"\"{h}\":\"{url}\"")) +
                    $",\"SignInPageUrlFormat\":\"{url}/ap/signin?\",\"NotificationsEndpoint\":\"{url}/v1/desktop/notifications\",\"EnableBacktrace\":false}}");
                File.Delete(Path.Combine(Constants.LocalStoragePath, "refresh-token"));
            }
            Start();
            // Settings load asynchronously, so the wait holds until the token service points at
            // this server.
            WaitFor(() => App.Settings.TokenServiceUrl == url);
            if (!_hosts.SignedIn)
            {
                // The login window loads the sign-in page, which redirects with a code.
                var auth = Locator.Current.GetService<Amazon.Auth.Map.IAuthService>();
                // While subscribed, each auth portal request opens the login window and marks the
                // event handled with the window's result; disposing afterwards stops later
                // renewals from opening it.
                using (auth.ShowingAuthPortal.Subscribe(async e =>
                {
                    var window = Locator.Current.GetService<Amazon.CloudDrive.Login.LoginWindowController>();
                    window.ShowWindow(null);
                    e.SetHandled(await window.LoginCompletion());
                }))
                {
                    // A renewal with a value means the login produced a usable token.
                    Assert.True((await auth.RenewAccessTokenAsync()).HasValue);
                }
                _hosts.SignedIn = true;
            }
        }

        [Theory]
        [InlineData("", 2)]
        [InlineData("--source-autoplay", 1)]
        public async System.Threading.Tasks.Task AnUploadPathFromTheCommandLineIsQueued(string source, int files)
        {
            await SignedIn();
            // A unique folder under the test home keeps records from other runs out of the
            // partial-path query.
            var folder = Path.Combine(TestEnvironment.Home, "to-upload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllBytes(Path.Combine(folder, "p.jpg"), new byte[] { 0xff, 0xd8, 0xff, 0xe0 });
            // Without a source both files are queued; with --source-autoplay only p.jpg is, into a
            // cloud folder.
            var context = StartupContext.Parse(new[] { "--upload=" + folder, source });
            // The steps before it run on a first start only (another test may have run the whole start).
            await Locator.Current.GetService<CustomerAutofacRegistrationTask>().Run(context);
            await Locator.Current.GetService<InitializeDatabasesTask>().Run(context);
            var upload = Locator.Current.GetService<UploadArgStartupTask>();
            Assert.True(await upload.ShouldRun(context));
            await upload.Run(context);
            // Files under the path become upload records; a media import (AutoPlay) takes photos and videos only, into a dated cloud folder.
            var uploads = Locator.Current.GetService<Amazon.CloudDrive.Database.ManualUpload.IManualUploadDatabase>();
            // The trailing "%" matches every path beneath the folder.
            var records = uploads.GetUploadsByPartialPath(folder + "%");
            Assert.Equal(files, records.Count(r => r.TargetType == Amazon.CloudDrive.Services.TargetType.File));
            Assert.Contains(records, r => r.Path == Path.Combine(folder, "p.jpg"));
            // A destination node is set on every record only for the autoplay import.
            Assert.Equal(source != "", records.All(r => r.DestinationNodeId != null));
        }

        /// <summary>A reopen is left to the system until the start has run; after it, the external steps show the drive window.</summary>
        [Fact]
        public async System.Threading.Tasks.Task AReopenAfterTheStartShowsTheDriveWindow()
        {
            await SignedIn();
            await Locator.Current.GetService<CustomerAutofacRegistrationTask>().Run(StartupContext.Parse(new string[0]));
            // A customer past the first-run, onboarding and release-notes windows.
            var settings = Locator.Current.GetService<ICustomerSettings>();
            settings.FtueVersion = 1;
            settings.OnboardingVersion = Amazon.CloudDrive.UI.OnboardingWindow.OnboardingInfo.LatestOnboardingVersion;
            settings.ReleaseNotesVersion = 11;
            var drive = (Amazon.CloudDrive.UI.DriveWindow.DriveWindowService)Locator.Current.GetService<Amazon.CloudDrive.UI.DriveWindow.IDriveWindowService>();
            var appDelegate = new AppDelegate();
            // Before the start has run, the reopen is declined and left to the system.
            Assert.False(appDelegate.ApplicationShouldHandleReopen(NSApplication.SharedApplication, false));
            try
            {
                // Runs the whole start in testing mode, with 60 seconds to finish.
                Assert.True(StartupTaskManager.Run(StartupContext.Parse(new[] { "--source-testing" })).Wait(TimeSpan.FromSeconds(60)));
                Assert.True(StartupTaskManager.HasRun);
                // The start itself leaves the drive window closed, so the later open comes from
                // the reopen.
                Assert.False(drive.IsOpen);

                Assert.True(appDelegate.ApplicationShouldHandleReopen(NSApplication.SharedApplication, false));
                WaitFor(() => drive.IsOpen);
            }
            finally
            {
                // The reopen's context (a crash relaunches) gives way to the testing one (a crash ends the run).
                Start();
                // Closing the window and stopping the workers keeps their timers and UI out of
                // later tests.
                drive.Close();
                Locator.Current.GetService<Amazon.CloudDrive.Infrastructure.State.Workers.IWorkersStateMachine>().StopAll().Wait();
            }
        }

        /// <summary>Sign-out deletes the refresh token, which the token worker's watcher sees as well; the app restarts once, as a sign-out.</summary>
        [Fact]
        public async System.Threading.Tasks.Task SignOutRestartsOnceAsASignOut()
        {
            await SignedIn();
            // The recorder is both the restart's shutdown and its log sink, so the expected list
            // interleaves log lines with the quit call.
            var seen = new Recorder();
            var restart = new AppRestart(seen, new Serilog.LoggerConfiguration().WriteTo.Sink(seen).CreateLogger());
            var auth = Locator.Current.GetService<Amazon.Auth.Map.IAuthService>();
            // Built directly with the same restart, so the token watcher's restart reaches the
            // recorder too.
            var worker = new AccessTokenWorker(auth, Locator.Current.GetService<IAppSettings>(), App.Logger, restart,
                Locator.Current.GetService<IAppInfo>(), Locator.Current.GetService<TickTockTimer>());
            await worker.Start();
            try
            {
                // The relaunch here is of the test host, which ends at once.
                await new CustomerSignOut(auth, restart, Locator.Current.GetService<IAppStartup>()).SignOut();
                // The watcher's restart (it has no reason of its own, so it waits a second) comes within this time.
                Thread.Sleep(2000);
                // Expected order: the sign-out's restart with --signout, the quit, then the
                // watcher's restart refused because the app is already quitting, so the app
                // restarts only once.
                Assert.Equal(new[] { "Restarting the app with [\"--source-restart\", \"--signout\"]", "quit",
                    "Already quitting: no restart with [\"--source-restart\"]" }, seen.Calls);
            }
            finally
            {
                await worker.Stop();
                // Clears the quitting state and forces the next test to sign in again, since the
                // token is gone.
                App.ShuttingDown = false;
                _hosts.SignedIn = false;
            }
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("--source-restart", true)]
        [InlineData("--source-autostart", false)]
        public void TheProgramStopsACrashLoopUnlessStartedFromElsewhere(string source, bool killed)
        {
            // A fresh HOME per run, so the program reads only the counter this test writes.
            var home = Path.Combine(TestEnvironment.Home, "crashloop-" + Guid.NewGuid().ToString("N"));
            var counter = Path.Combine(home, "Library", "Logs", "SolraBex", "Crashes", "crash-frequency");
            Directory.CreateDirectory(Path.GetDirectoryName(counter));
            // Ten crashes stamped now is the count the helper treats as a crash loop.
            File.WriteAllText(counter, $"{DateTimeOffset.UtcNow.Ticks}:10");
            // The counter still reading ":10" means the program has not gone on to change it; a
            // failed read counts as changed.
            Func<bool> looping = () =>
            {
                try { return File.ReadAllText(counter).EndsWith(":10"); }
                catch (IOException) { return false; }
            };
            // --crash-exit: should the run go on and crash, it ends instead of relaunching itself.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(TestEnvironment.Built("SolraBex", "SolraBex.dll"));
            start.ArgumentList.Add("--crash-exit");
            if (source != "")
            {
                start.ArgumentList.Add(source);
            }
            start.Environment["HOME"] = home;
            using var process = Process.Start(start);
            try
            {
                var sw = Stopwatch.StartNew();
                // Waits until the program exits, the counter changes, or 20 seconds pass.
                while (!process.HasExited && looping() && sw.ElapsedMilliseconds < 20000)
                {
                    Thread.Sleep(20);
                }
                // A killed start leaves the counter at ":10"; a start from autostart goes on and
                // changes it.
                Assert.Equal(killed, looping());
                if (killed)
                {
                    Assert.True(process.WaitForExit(20000));
                    // The crash-loop stop ends the program with exit code 137.
                    Assert.Equal(137, process.ExitCode);
                }
            }
            finally
            {
                if (!process.HasExited)
                {
                    // Kill(true) also ends the program's child processes, so none outlive the
                    // test.
                    process.Kill(true);
                }
            }
        }
    }
}
