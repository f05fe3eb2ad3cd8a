/*
 * Exercises the app's jobs that talk to outside hosts against a shared StandInServer fixture: each
 * test's constructor points every host setting at that server and serves the same values as the
 * remote all.config. The test then serves files under the server's data folder, drives a worker or
 * task, and polls for uploads, settings reloads or worker states. The App and its container are
 * static, so App.Init runs only once per process and state carries from test to test. That is why
 * tests restore the settings they change, Dispose removes served kill, update and config files,
 * and uploads are matched by unique probe strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Commands;
using INetworkDetector = Amazon.Auth.Map.INetworkDetector;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>Jobs against the outside hosts (crash/log/metric uploads, settings, kill switch, updates, availability).</summary>
    public class HostJobsTests : IClassFixture<StandInServer>, IDisposable
    {
        /// <summary>
        /// Static so the static helpers can reach the fixture; each test's constructor sets it
        /// again to the same instance.
        /// </summary>
        static StandInServer server;
        /// <summary>
        /// Makes the network availability task run only for the first test of the process.
        /// </summary>
        static bool networkChecked;
        static readonly string Settings = Path.Combine(Constants.LocalStoragePath, "app-settings.json");

        public HostJobsTests(StandInServer fixture)
        {
            // The constructor runs before every test, so the settings and served config are
            // rewritten each time.
            server = fixture;
            var hosts = new JObject { ["EnableBacktrace"] = false };
            foreach (var key in new[] { "TokenServiceUrl", "SettingsCdnUrl", "KillSwitchUrl", "DownloadsUrl", "UpdatesUrl", "InstallerUrl", "DetLogsUrl", "DeviceMetricsUrl" })
            {
                hosts[key] = server.Url;
            }
            Directory.CreateDirectory(Constants.LocalStoragePath);
            Write(Settings, hosts.ToString());
            // Serving the same hosts as the remote all.config keeps a settings refresh from
            // merging other hosts back over them.
            Serve("config/all.config", hosts.ToString());
            // The app is static and initialized once per process; a second Init is skipped.
            if (App.DependencyLocator == null)
            {
                App.Init(StartupContext.Parse(new[] { "--source-testing" }));
            }
            // Settings reload asynchronously from the file, so the test waits until the new hosts
            // are live.
            Until(() => App.Settings.KillSwitchUrl == server.Url && App.Settings.TokenServiceUrl == server.Url);
            if (!networkChecked)
            {
                networkChecked = true;
                Get<NetworkAvailabilityTask>().Run(StartupContext.Parse(new string[0])).Wait();
            }
        }

        public void Dispose()
        {
            // Uploads are kept, so tests tell theirs apart by probe strings; only served kill,
            // update and config files go. Some tests call this mid-test to stop serving a file.
            foreach (var dir in new[] { "kill", "update", "config" })
            {
                var path = Path.Combine(server.Data, "files", dir);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        // Moved into place whole, as the app writes it, so the settings watcher never reads it half written.
        static void Write(string path, string text)
        {
            // The temporary file is moved over the old one with overwrite set, so the target
            // always holds a whole file.
            File.WriteAllText(path + ".new", text);
            File.Move(path + ".new", path, true);
        }

        static void Serve(string path, string body)
        {
            var file = Path.Combine(server.Data, "files", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, body);
        }

        // Merges the values into app-settings.json and waits until AppSettings has reloaded them.
        static void Set(params (string Key, int Value)[] values)
        {
            // The current file is read first, so keys not passed in keep their values.
            var json = JObject.Parse(File.ReadAllText(Settings));
            foreach (var v in values)
            {
                json[v.Key] = v.Value;
            }
            Write(Settings, json.ToString());
            // Each key must name an int property of IAppSettings: the reload check reads it by
            // reflection and casts to int.
            Until(() => values.All(v => (int)typeof(IAppSettings).GetProperty(v.Key).GetValue(App.Settings) == v.Value));
        }

        /// <summary>
        /// kind matches the upload body file's suffix; a non-null tag must also appear as the
        /// X-Upload-Tag header in the .json file beside the body.
        /// </summary>
        static bool Uploaded(string kind, string tag, string text) =>
            Uploads(kind).Any(f => Read(f).Contains(text) && (tag == null || Read(Path.ChangeExtension(f, ".json")).Contains("\"X-Upload-Tag\": \"" + tag + "\"")));

        // The server may still be writing the file.
        static string Read(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // An empty string makes Contains false, so a polling caller simply retries.
                return "";
            }
        }

        /// <summary>
        /// Sorted by file name; an empty array when nothing has been uploaded yet.
        /// </summary>
        static string[] Uploads(string kind) =>
            Directory.Exists(Path.Combine(server.Data, "uploads"))
                ? Directory.GetFiles(Path.Combine(server.Data, "uploads"), "*-" + kind + ".body").OrderBy(f => f).ToArray()
                : new string[0];

        static void Until(Func<bool> done, int seconds = 10)
        {
            // Fails the test through Assert once the deadline passes, polling every 50 ms; the
            // default wait is 10 seconds.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }

        static T Get<T>() => (T)Locator.Current.GetService(typeof(T));

        sealed class QuitRecorder : NSApplicationDelegate
        {
            /// <summary>
            /// Counts WillTerminate calls while the recorder is the application delegate.
            /// </summary>
            public int Terminated;
            public override void WillTerminate(NSNotification notification) => Terminated++;
        }

        // Runs the action with a recording application delegate: the real AppShutdown's terminate request reaches
        // it instead of ending the test process. Returns how many times the app was terminated.
        static int Terminations(Action action)
        {
            var app = NSApplication.SharedApplication;
            var recorder = new QuitRecorder();
            var before = app.Delegate;
            app.Delegate = recorder;
            try
            {
                action();
                // Gives a terminate request that arrives after the action returns time to reach
                // the recorder.
                Thread.Sleep(200);
                return recorder.Terminated;
            }
            finally
            {
                // The original delegate is restored, and ShuttingDown is reset so later tests are
                // not run as if the app were quitting.
                app.Delegate = before;
                App.ShuttingDown = false;
            }
        }

        // Any served .kill file (all, this version, this version and device; whatever its body) shows the
        // warning, opens the link when confirmed and quits.
        [Theory]
        [InlineData("all", "{\"Default\":{\"Message\":\"stop\",\"Link\":\"https://example.com/why\"}}", "stop", true)]
        [InlineData("{0}", "", null, false)]
        [InlineData("{0}-{1}", "not json", null, false)]
        public void KillSwitchShowsTheWarningAndQuits(string name, string body, string message, bool link)
        {
            var info = Get<IAppInfo>();
            // {0} is the app version and {1} the device serial, so "{0}-{1}" serves
            // "<version>-<serial>.kill" and "all" serves all.kill.
            Serve($"kill/{string.Format(name, info.Version, info.DeviceSerialId)}.kill", body);
            var shown = new List<string>();
            var opened = NSWorkspace.SharedWorkspace.Opened.Count;
            // Records each alert's message and answers with the first button, which confirms the
            // warning.
            NSAlert.Answer = a => { shown.Add(a.MessageText); return (nint)(long)NSAlertButtonReturn.First; };
            try
            {
                // Exactly one termination: the worker quits the app once per served kill file.
                Assert.Equal(1, Terminations(() =>
                {
                    Assert.True(Get<IWorkersStateMachine>().AddAndStart<AppKillSwitchWorker>().Result);
                    Get<AppKillSwitchWorker>().Stop().Wait();
                }));
                // An empty or non-JSON body has no message, so the worker falls back to
                // DefaultKillSettings.Message.
                Assert.Equal(new[] { message ?? AppKillSwitchWorker.DefaultKillSettings.Message }, shown);
                // Only opens made during this test are counted, since the workspace keeps every
                // earlier open.
                Assert.Equal(link, NSWorkspace.SharedWorkspace.Opened.Skip(opened).Contains("open:https://example.com/why"));
            }
            finally
            {
                NSAlert.Answer = null;
            }
        }

        // The five settings files merge (most specific wins) into app-settings.json, which AppSettings reloads.
        [Fact]
        public void RemoteSettingsMergeMostSpecificLastAndReload()
        {
            var info = Get<IAppInfo>();
            var all = JObject.Parse(File.ReadAllText(Settings));
            // all.config sets both values, 5 and 7.
            all["SessionPingTimeInSeconds"] = 5;
            all["KillMessageShowTimeInSeconds"] = 7;
            Serve("config/all.config", all.ToString());
            // The version-and-device file sets only the ping time, to 9. After the merge, ping is
            // 9 because the more specific file wins, and the kill message time stays 7 from
            // all.config.
            Serve($"config/{info.Version}-{info.DeviceSerialId}.config", "{\"SessionPingTimeInSeconds\":9}");
            var worker = Get<AppSettingsWorker>();
            worker.RefreshAppSettings().Wait();
            Until(() => App.Settings.SessionPingTimeInSeconds == 9);
            Assert.Equal(7, App.Settings.KillMessageShowTimeInSeconds);
        }

        // A native crash report of the app or its installer is converted, uploaded to DET by the startup task
        // and deleted on success; other programs' reports are left alone.
        [Theory]
        [InlineData("app", true, "Native_Foreground")]
        [InlineData("app", false, "Native")]
        [InlineData("installer", false, "Installer")]
        [InlineData("other", true, null)]
        public void NativeCrashReportIsConvertedUploadedAndDeleted(string owner, bool thread0, string crashType)
        {
            Directory.CreateDirectory(Constants.NativeCrashLogsPath);
            // The prefix chooses which program the report seems to come from: the app's display
            // name, the installer's prefix, or a name neither claims.
            var prefix = owner == "app" ? ((NSString)NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleDisplayName")).ToString()
                : owner == "installer" ? Constants.InstallerNativeCrashFilePrefix : "Other";
            // A fresh probe per run keeps uploads from earlier runs from matching.
            var probe = "EXC_" + Guid.NewGuid().ToString("N");
            var native = Path.Combine(Constants.NativeCrashLogsPath, prefix + "_" + probe + ".crash");
            // The "Thread 0 Crashed" line is what turns the app's crash type from Native into
            // Native_Foreground.
            File.WriteAllText(native, "Date/Time: 2026-01-01 10:20:30.123 +01:00\nException Type: " + probe + "\nException Codes: KERN_INVALID_ADDRESS at 0x10\n" + (thread0 ? "Thread 0 Crashed\n" : ""));
            App.PrepareNativeCrashLogsForUpload();
            var converted = Path.Combine(Get<IAppInfo>().CrashLogsPath, Path.GetFileName(native));
            // A report the app claims is moved into CrashLogsPath; one it does not claim stays
            // where it was.
            Assert.Equal(crashType == null, File.Exists(native));
            Assert.Equal(crashType != null, File.Exists(converted));
            Get<CrashUploaderTask>().Run(StartupContext.Parse(new string[0])).Wait();
            if (crashType == null)
            {
                // The unclaimed report is removed by the test itself, and nothing carrying its
                // probe may have been uploaded.
                File.Delete(native);
                Assert.False(Uploaded("det", "crash", probe));
                return;
            }
            // Success is seen as the converted file being deleted and an upload carrying the
            // probe.
            Until(() => !File.Exists(converted) && Uploaded("det", "crash", probe));
            var body = Uploads("det").Select(Read).Single(b => b.Contains(probe));
            Assert.StartsWith("MFBS/1.0 1\n", body);
            Assert.Contains("CrashType: " + crashType + "\n", body);
            // The report's local time minus its +01:00 offset, as Unix milliseconds.
            Assert.Contains("CrashTimeUtc: 1767259230123\n", body);
        }

        // service.unavailable above this device's dial-up value pauses all workers; none served, a value
        // no device is below, or an unreadable file keeps them running.
        [Theory]
        [InlineData("{\"Default\":{\"DialUpValue\":100}}", false)]
        [InlineData("{\"Default\":{\"DialUpValue\":0}}", true)]
        [InlineData("not json", true)]
        [InlineData(null, true)]
        public void ServiceUnavailableSwitchPausesTheWorkers(string body, bool available)
        {
            var workers = Get<IWorkersStateMachine>();
            var detector = Get<IServiceDetector>();
            if (body != null)
            {
                // With a null body nothing is served, so the check finds no file.
                Serve("kill/service.unavailable", body);
            }
            Get<ServiceAvailabilityTask>().Run(StartupContext.Parse(new string[0])).Wait();
            // Per these cases a dial-up value of 100 marks the service unavailable, while 0, an
            // unreadable body or no file leave it available.
            Assert.Equal(available, detector.IsAvailable);
            Until(() => workers.GlobalState == (available ? AggregatedWorkerState.Running : AggregatedWorkerState.Paused));
            // Stops serving the file, so the next check finds the service available and the
            // workers resume.
            Dispose();
            Assert.True(detector.CheckAvailability().Result);
            Until(() => workers.GlobalState == AggregatedWorkerState.Running);
        }

        // A service.unavailable request that times out leaves the availability as it was, and the check
        // still ends.
        [Fact]
        public void AServiceCheckThatTimesOutStillEnds()
        {
            // Port 0 takes a free port; the listener accepts connections but never answers, so the
            // request can only time out.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            var settings = JObject.Parse(File.ReadAllText(Settings));
            var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
            try
            {
                settings["DownloadsUrl"] = url;
                Write(Settings, settings.ToString());
                Until(() => App.Settings.DownloadsUrl == url);
                // A detector of the test's own, with a one-second HTTP timeout, so a hanging
                // request ends well inside the ten-second wait.
                var detector = new Amazon.CloudDrive.Infrastructure.ServiceDetector(Get<Serilog.ILogger>(), Get<IAppInfo>(), Get<ILocalization>(),
                    new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(1) }, Get<INetworkDetector>(), Get<IAppSettings>());
                var check = detector.CheckAvailability();
                Assert.True(check.Wait(TimeSpan.FromSeconds(10)), "the check never ended");
                // A timed-out request yields false.
                Assert.False(check.Result);
            }
            finally
            {
                // Restored even on failure, since later tests share the settings file.
                settings["DownloadsUrl"] = server.Url;
                Write(Settings, settings.ToString());
                Until(() => App.Settings.DownloadsUrl == server.Url);
                silent.Stop();
            }
        }

        // With no remote settings file served, the current settings stay.
        [Fact]
        public void SettingsStayWhenNoRemoteFileIsServed()
        {
            // Removes any served config, so the refresh finds no remote file.
            Dispose();
            Set(("SessionPingTimeInSeconds", 11));
            Get<AppSettingsWorker>().RefreshAppSettings().Wait();
            // Gives a wrong reload time to show before the values are checked.
            Thread.Sleep(300);
            Assert.Equal(11, App.Settings.SessionPingTimeInSeconds);
            Assert.Equal(server.Url, App.Settings.KillSwitchUrl);
        }

        // Losing the network pauses the workers, getting it back resumes them.
        [Fact]
        public void NetworkLossPausesAndReturnResumesTheWorkers()
        {
            var workers = Get<IWorkersStateMachine>();
            var network = Get<INetworkDetector>();
            var settings = JObject.Parse(File.ReadAllText(Settings));
            try
            {
                // An address where the network check fails, as the next assert expects.
                settings["TokenServiceUrl"] = "http://127.0.0.1:9";
                Write(Settings, settings.ToString());
                Until(() => App.Settings.TokenServiceUrl == "http://127.0.0.1:9");
                Assert.False(network.CheckAvailabilityAsync(true).Result);
                Until(() => workers.GlobalState == AggregatedWorkerState.Paused);
            }
            finally
            {
                settings["TokenServiceUrl"] = server.Url;
                Write(Settings, settings.ToString());
                Until(() => App.Settings.TokenServiceUrl == server.Url);
            }
            // With the token host restored the check passes again, and the workers leave Paused.
            Assert.True(network.CheckAvailabilityAsync(true).Result);
            Until(() => workers.GlobalState == AggregatedWorkerState.Running);
        }

        // A compatible update is downloaded and its installer started, then the app quits; an incompatible
        // system is only told (no install); a device outside the dial-up gets neither.
        [Theory]
        [InlineData("1.0", 100, "install")]
        [InlineData("999.0", 100, "told")]
        [InlineData("1.0", 0, "nothing")]
        public void UpdateInstallsOnlyWhenCompatibleAndEligible(string minimumOs, int dialUp, string expected)
        {
            var info = Get<IAppInfo>();
            var env = Get<IEnvironment>();
            // The served installer script writes its arguments here, so the marker exists only if
            // the installer ran.
            var marker = Path.Combine(server.Data, "installer-ran");
            File.Delete(marker);
            // min-supported.update gives the lowest supported OS version, so 999.0 makes this
            // system incompatible.
            Serve("update/min-supported.update", "{\"CloudDriveMac\":\"" + minimumOs + "\"}");
            // The update file is keyed by app version, OS model and a two-part OS version; its
            // dial-up value decides whether this device is offered the update.
            Serve($"update/{info.Version}-{env.OSModel}-{env.OSVersion.ToString(2)}.update", "{\"Default\":{\"UpdateExists\":true,\"DialUpValue\":" + dialUp + "}}");
            var zip = Path.Combine(server.Data, "files/mac/DesktopInstallerApp.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                var entry = archive.CreateEntry("installer");
                // Puts a Unix file mode into the high 16 bits of the entry's external attributes,
                // where zip keeps it, so the extracted script can be executed.
                entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
                using (var w = new StreamWriter(entry.Open()))
                {
                    w.Write("#!/bin/sh\necho \"$@\" > '" + marker + "'\n");
                }
            }
            IncompatibleUpdateAvailableEvent told = null;
            var quits = Terminations(() =>
            {
                // Keeps the last IncompatibleUpdateAvailableEvent seen; other events leave it
                // unchanged through the ?? fallback.
                using (App.EventService.Subscribe(e => told = e as IncompatibleUpdateAvailableEvent ?? told))
                {
                    Get<AppUpdaterWorker>().CheckForUpdate().Wait();
                    // Each wait is skipped at once unless its case is the expected one.
                    Until(() => expected != "install" || Read(marker).Contains("--quiet"));
                    Until(() => expected != "told" || told != null);
                }
            });
            Assert.Equal(expected == "install" ? 1 : 0, quits);
            Assert.Equal(expected == "install", File.Exists(marker));
            // The cast to object gives both branches one type, so the reason compares as null when
            // nothing was told.
            Assert.Equal(expected == "told" ? Amazon.CloudDrive.Services.CloudDrive.IncompatibilityReason.OS : (object)null, told?.Reason);
        }

        // Health and business metrics go to the metrics database (testing mode), to the health and business
        // logs uploaded to DET, and through 002's metric batches to the device-metrics host.
        [Fact]
        public void MetricsAreRecordedAndUploaded()
        {
            // One-second intervals let all three uploads happen within the 20-second wait.
            Set(("SendPmetLogsTimeInSeconds", 1), ("SendBusinessMetricsTimeInSeconds", 1), ("MinMetricBatchUploadIntervalInSeconds", 1));
            var probe = "Probe" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Fills exactly one batch of MaxMetricEntriesPerBatch entries so the batch goes out.
            for (var i = 0; i < App.Settings.MaxMetricEntriesPerBatch; i++)
            {
                App.AddHealthMetric(probe, new Dictionary<string, long> { { "Count", 1 } });
            }
            App.AddBusinessMetric(BusinessMetrics.AppLaunched, eventTag: probe);
            var db = Get<IMetricsDatabase>();
            Assert.Contains(db.GetAllHealthMetrics(), m => m.Metric == probe && m.Counter == "Count" && m.Value == 1);
            Assert.Contains(db.GetAllBusinessMetrics(), m => m.EventTag == probe);
            // Three paths: DET uploads tagged metrics and business, and untagged uploads of the
            // metrics kind.
            Until(() => Uploaded("det", "metrics", probe) && Uploaded("det", "business", probe) && Uploaded("metrics", null, probe), 20);
        }

        // The performance worker samples this process's counters and reports CPU, handles, threads and memory.
        [Fact]
        public void PerformanceMetricsAreReported()
        {
            // Sampled every second and reported after two samples.
            Set(("AppPerformanceAggregationIntervalInSeconds", 1), ("AppPerformanceAggregationIntervalReportingCount", 2));
            var start = DateTimeOffset.Now;
            Assert.True(Get<IWorkersStateMachine>().AddAndStart<Amazon.CloudDrive.Services.Diagnostics.AppPerformanceService>().Result);
            var counters = new[] { "NormalizedCpuTimePercentageMax", "HandleCountMax", "ThreadCountMax", "PrivateMBMax", "VirtualMBMax", "WorkingSetMBMax" };
            // Only records written after the start count, since the database keeps those of
            // earlier tests.
            Until(() => counters.All(c => Get<IMetricsDatabase>().GetAllHealthMetrics().Any(m => m.Metric == "Performance" && m.Counter == c && m.Timestamp >= start)), 20);
            Assert.Contains(Get<IMetricsDatabase>().GetAllHealthMetrics(), m => m.Counter == "ThreadCountMax" && m.Value > 1);
            // Stopped so it does not keep sampling in later tests.
            Get<Amazon.CloudDrive.Services.Diagnostics.AppPerformanceService>().Stop().Wait();
        }

        // "Send logs" asks for the diagnostic report and uploads the rolled app log (the report itself needs
        // a signed-in customer's settings).
        [Fact]
        public void SendLogsUploadsTheRolledLog()
        {
            var probe = "Probe" + Guid.NewGuid().ToString("N");
            App.Logger.Information(probe);
            var asked = false;
            // |= keeps asked true once the request has been seen, whatever events follow.
            using (App.EventService.Subscribe(e => asked |= e is Amazon.CloudDrive.Services.PushNotifications.Events.GetReportNotificationEvent))
            {
                Get<SendLogsCommand>().ExecuteAsync().Wait();
                Until(() => asked && Uploaded("det", "log", probe));
            }
        }

        // A sent log with non-ASCII text declares its content length in the UTF-8 bytes its body carries.
        [Fact]
        public async System.Threading.Tasks.Task SentLogsDeclareTheirContentLengthInBytes()
        {
            // é and ü take two UTF-8 bytes each, so the body's byte count is two more than its
            // character count.
            var probe = "Probe" + Guid.NewGuid().ToString("N") + " caf\u00e9 \u00fcber";
            App.Logger.Information(probe);
            await Get<SendLogsCommand>().ExecuteAsync();
            Until(() => Uploaded("det", "log", probe));
            var file = Uploads("det").First(f => Read(f).Contains(probe));
            int declared = 0, carried = 0;
            // The server may still be writing the body.
            Until(() =>
            {
                var body = File.ReadAllBytes(file);
                var text = System.Text.Encoding.UTF8.GetString(body);
                // The header ends at the first blank line; without one the body is not complete
                // yet.
                var end = text.IndexOf("\n\n", StringComparison.Ordinal);
                if (end < 0)
                {
                    return false;
                }
                declared = int.Parse(text.Substring(0, end).Split('\n').Single(l => l.StartsWith("Content-Length: ")).Substring("Content-Length: ".Length));
                // The header is ASCII: its characters are its bytes.
                carried = body.Length - (end + 2);
                // Waits until at least the declared number of bytes has arrived.
                return carried >= declared;
            });
            // Equal counts show that Content-Length counts bytes, not characters.
            Assert.Equal(carried, declared);
        }

        // The session ping task reports a Session ping on its timer.
        [Fact]
        public void SessionPingIsReportedOnItsTimer()
        {
            // A one-second timer lets a ping appear within the default wait.
            Set(("SessionPingTimeInSeconds", 1));
            var start = DateTimeOffset.Now;
            // Run starts the timer; the ping is recorded later, so the metrics database is polled.
            Get<SessionPingTask>().Run(StartupContext.Parse(new string[0])).Wait();
            Until(() => Get<IMetricsDatabase>().GetAllHealthMetrics().Any(m => m.Metric == "Session" && m.Counter == "Ping" && m.Timestamp >= start));
        }
    }
}
