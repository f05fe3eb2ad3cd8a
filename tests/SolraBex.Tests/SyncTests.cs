using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Workers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.IntentHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.Resources;
using AppKit;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.PushNotifications;
using Amazon.CloudDrive.Services.PushNotifications.Events;
using Autofac;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>Sync, the changes feed and push notifications against the stand-in server.</summary>
    public class SyncTests : IClassFixture<SyncTests.SignedInServer>
    {
        readonly StandInServer _server;

        public SyncTests(SignedInServer server)
        {
            _server = server.Server;
        }

        public sealed class SignedInServer : IDisposable
        {
            public StandInServer Server { get; } = SignedIn();

            public void Dispose() => Server.Dispose();
        }

        static T Get<T>() => (T)App.DependencyLocator.GetService(typeof(T));

        [Fact]
        public void APushedGetChangesReachesTheGetChangesHandler()
        {
            // The server also tells of its own changes (window from the settings): only the pushed one counts.
            var events = App.EventService.OfType<GetChangesNotificationEvent>().Where(e => e.ChangeWindow == TimeSpan.FromSeconds(7)).Replay();
            using (events.Connect())
            using (var push = Get<IPushNotificationService>())
            {
                Assert.True(push.Connect().Result);
                Assert.True(push.IsConnected);
                _server.Push("{\"type\":\"GetChanges\",\"WindowSeconds\":7}");
                Assert.NotNull(events.Timeout(TimeSpan.FromSeconds(10)).FirstAsync().Wait());
            }
        }

        [Fact]
        public void ANewCloudFolderReachesTheCloudDatabaseThroughPushAndTheChangesFeed()
        {
            var db = Get<ICloudDriveDatabase>();
            using (Handling<GetChangesNotificationEventHandler>())
            using (var push = Get<IPushNotificationService>())
            {
                Assert.True(push.Connect().Result);
                var folder = Get<ICloudDriveService>().CreateFolder(new CloudDriveFolderMetadata { Name = "from-the-cloud", Parents = new List<string> { db.RootNode.NodeId } }).Result;
                Assert.True(folder.IsSuccessStatusCode);
                Assert.True(Poll(() => db.GetNodeByNodeId(folder.Data.NodeId) != null));
            }
        }

        /// <summary>A changes-feed (or push connect) call that comes after the running call gave its result, but before it ended, gets a call of its own.</summary>
        [Fact]
        public void ACallAfterTheRunningOneGaveItsResultGetsARunOfItsOwn()
        {
            var given = new System.Threading.Tasks.TaskCompletionSource();
            var ending = new System.Threading.Tasks.TaskCompletionSource();
            var runs = 0;
            var call = new Amazon.CloudDrive.Helpers.InterlockedExecution<int>(async subject =>
            {
                var run = Interlocked.Increment(ref runs);
                subject.OnNext(run);
                if (run == 1)
                {
                    given.SetResult();
                    await ending.Task;
                }
            });
            var first = call.Execute();
            Assert.True(given.Task.Wait(TimeSpan.FromSeconds(5)));
            var late = call.Execute();
            ending.SetResult();
            Assert.Equal(1, first.Result);
            Assert.True(late.Wait(TimeSpan.FromSeconds(5)), "the late call got no result");
            Assert.Equal(2, late.Result);
        }

        /// <summary>A file made in new folders in the sync folder goes up, and a file another device adds comes down into the folder.</summary>
        [Fact]
        public void TheSyncWorkersUploadANewLocalFileAndDownloadANewCloudFile()
        {
            var folder = SyncFolder();
            var scans = Get<ICloudDriveScannerService>().NodesChanged.Replay();
            using (scans.Connect())
            using (SyncWorkers())
            {
                // Sync has had its first look at both sides: what is made after it comes through the watcher and the changes feed.
                Assert.NotNull(scans.Timeout(TimeSpan.FromSeconds(10)).FirstAsync().Wait());

                var db = Get<IFilesSyncDatabase>();
                var local = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "new", "newer")).FullName, "made-here.txt");
                File.WriteAllText(local, "local bytes");
                Assert.True(Poll(() => db.GetFileByLocalPath(local) is { Status: SyncStatus.Synced, NodeId: not null }), "upload");

                var bytes = Encoding.UTF8.GetBytes("cloud bytes");
                var metadata = new CloudDriveFileMetadata { Name = "made-there-" + Guid.NewGuid().ToString("N") + ".txt", Md5 = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), Parents = new List<string> { Get<ICloudDriveDatabase>().RootNode.NodeId } };
                Assert.True(Get<ICloudDriveService>().CreateFile<UploadResponseNode>(metadata, new MemoryStream(bytes)).Result.IsSuccessStatusCode);
                // The changes feed, as a push or its timer runs it.
                Assert.True(Get<ICloudDriveChangesService>().GetLatestChanges().Result);
                var downloaded = Path.Combine(folder, metadata.Name);
                Assert.True(Poll(() => File.Exists(downloaded) && File.ReadAllText(downloaded) == "cloud bytes"), "download");
            }
        }

        /// <summary>Parallel work (as sync runs its operations) with the default options, no limit of its own and the default scheduler's none, runs every item.</summary>
        [Fact]
        public void ParallelWorkWithTheDefaultOptionsRunsEveryItem()
        {
            var done = new System.Collections.Concurrent.ConcurrentBag<int>();
            var completions = Amazon.CloudDrive.Helpers.ParallelAsync.ForEach(Enumerable.Range(1, 5), new Amazon.CloudDrive.Helpers.ParallelAsyncOptions(),
                (item, token) => { done.Add(item); return System.Threading.Tasks.Task.CompletedTask; }, e => throw e).Result;
            Assert.Equal(Enumerable.Range(1, 5), done.OrderBy(i => i));
            Assert.NotEmpty(completions);
        }

        /// <summary>A synced file renamed in the sync folder while sync runs reaches the cloud under its new name; its old node goes to the trash and its old record goes.</summary>
        [Fact]
        public void ALocalRenameIsPassedOnWhileSyncRuns()
        {
            var folder = SyncFolder();
            using (SyncWorkers())
            {
                var db = Get<IFilesSyncDatabase>();
                var before = Path.Combine(folder, "before.txt");
                File.WriteAllText(before, "renamed bytes");
                Assert.True(Poll(() => db.GetFileByLocalPath(before) is { Status: SyncStatus.Synced, NodeId: not null }), "upload");
                var oldNode = db.GetFileByLocalPath(before).NodeId;

                var after = Path.Combine(folder, "after.txt");
                File.Move(before, after);
                Assert.True(Poll(() => db.GetFileByLocalPath(before) == null && db.GetFileByLocalPath(after) is { Status: SyncStatus.Synced, NodeId: not null }
                    && Get<INodeService>().GetNode(oldNode, NodeSource.Network).Result.Status == "TRASH", 30));
            }
        }

        /// <summary>A change the watcher finds to an item the sync engine has taken (Processing) leaves its record to the engine; saved as Waiting, the record was taken again while its upload ran, and uploaded twice.</summary>
        [Fact]
        public void TheWatcherLeavesARecordTheSyncEngineHasTakenToIt()
        {
            var folder = SyncFolder();
            var db = Get<IFilesSyncDatabase>();
            var taken = Path.Combine(folder, "taken.txt");
            File.WriteAllText(taken, "taken bytes");
            var record = new FilesSyncRecord(Get<Amazon.CloudDrive.Services.FileSystem.IFileSystem>().GetPath(taken)) { Status = SyncStatus.Waiting, CloudStatus = CloudStatus.Unsynced, TransferType = SyncTransferType.Upload };
            Assert.True(db.SaveFile(record) && db.SetProcessing(record, DateTimeOffset.Now));
            // The engine takes what the watcher finds; not running, it leaves Processing as it is.
            Get<SyncWorker>();
            var watcher = Get<SyncWatcherWorker>();
            Assert.True(watcher.Start().Result);
            try
            {
                // As the app writes its own metadata on the item, which the watcher is told of.
                Assert.True(Get<IFilesSyncMetadata>().Set(taken, null, Guid.NewGuid().ToString("N"), TargetType.File));
                // The watcher takes its changes in turn: once the later file has its record, the change above was taken.
                var later = Path.Combine(folder, "later.txt");
                File.WriteAllText(later, "later bytes");
                Assert.True(Poll(() => db.GetFileByLocalPath(later) != null));
                Assert.Equal(SyncStatus.Processing, db.GetFileByLocalPath(taken).Status);
            }
            finally
            {
                watcher.Stop().Wait();
                Get<ICustomerSettings>().AppMode &= ~AppMode.Sync;
            }
        }

        /// <summary>Started to turn sync on, the onboarding window opens on its sync page; Start sync creates the sync folder and turns sync on.</summary>
        [Fact]
        public void StartSyncInTheOnboardingWindowTurnsSyncOn()
        {
            Program.RegisterPlatform();
            var settings = Get<ICustomerSettings>();
            settings.AppMode &= ~AppMode.Sync;
            // Sync is not set up: its last folder is gone.
            var parent = Path.Combine(TestEnvironment.Home, "onboarding-" + Guid.NewGuid().ToString("N"));
            settings.SyncPath = Path.Combine(parent, "gone");
            var onboarding = System.Threading.Tasks.Task.Run(() => Run(typeof(WorkflowManagerTask<OnboardingWorkflowManager>)));

            NSButton start = null;
            Assert.True(Poll(() => (start = NSApplication.SharedApplication.Windows.Where(w => w.IsVisible && w.ContentView != null).SelectMany(w => UiTests.Views(w.ContentView))
                .OfType<NSButton>().FirstOrDefault(b => b.Title == Strings.clouddrive_desktop_onboarding_startsync)) != null), "Start sync");
            // The folder the user picks under "Other…".
            Get<OnboardingViewModel>().SyncPage.ChosenFolderPath = parent;
            NSApplication.SharedApplication.InvokeOnMainThread(() => start.PerformClick(null));
            Assert.True(onboarding.Wait(TimeSpan.FromSeconds(15)));
            Assert.True(Directory.Exists(Path.Combine(parent, "Amazon Drive")));
            Assert.Equal(Path.Combine(parent, "Amazon Drive"), settings.SyncPath);
            Assert.True(settings.AppMode.HasFlag(AppMode.Sync));
        }

        /// <summary>A sync folder chosen under "Other…" on the system drive is refused outside the home and taken inside it.</summary>
        [Fact]
        public void ASyncFolderOnTheSystemDriveIsTakenOnlyInsideTheHome()
        {
            var syncFolder = Get<IAppSyncFolder>();
            // A folder right under the root; asked again while the shared mount table is changing.
            var outside = Path.Combine("/", "solrabex-outside-" + Guid.NewGuid().ToString("N"));
            Assert.True(Poll(() => !syncFolder.ValidateDrive(outside), 5), "refused");
            Assert.True(syncFolder.ValidateDrive(Path.Combine(TestEnvironment.Home, "inside-" + Guid.NewGuid().ToString("N"))));
        }

        [Fact]
        public void RetryingFailedSyncItemsPutsErroredItemsBackToWaiting()
        {
            var path = Path.Combine(SyncFolder(), "failed.txt");
            File.WriteAllText(path, "failed bytes");
            var db = Get<IFilesSyncDatabase>();
            Assert.True(db.SaveFile(new FilesSyncRecord(new FileInfo(path).CreateFileSystemObject()) { Status = SyncStatus.Errored, TransferType = SyncTransferType.Upload }));
            using (Handling<RetryFailedSyncItemsIntentHandler>())
            {
                App.EventService.Publish(new RetryFailedSyncItemsIntent());
                Assert.True(Poll(() => db.GetFileByLocalPath(path).Status == SyncStatus.Waiting));
            }
        }

        [Fact]
        public void TheSyncShortcutShowsTheSyncFolderInTheFileBrowser()
        {
            var folder = SyncFolder();
            Get<ICustomerSettings>().OnboardingVersion = Amazon.CloudDrive.UI.OnboardingWindow.OnboardingInfo.LatestOnboardingVersion;
            // The shortcut's arguments, run as the external startup tasks run each of theirs.
            var args = StartupContext.Parse(new[] { "--source-desktop", "--show-sync-folder" });
            var task = Get<ShowSyncFolderStartupTask>();
            Assert.True(task.ShouldRun(args).Result);
            task.Run(args).Wait();

            var log = TestEnvironment.FileBrowserLog;
            Assert.True(Poll(() => File.Exists(log) && File.ReadAllText(log).Contains(folder)));
        }

        /// <summary>Sync turned off stays off when startup runs again (as turning it off reruns it) with the folder still there.</summary>
        [Fact]
        public void SyncIsTurnedOffWhenTheSyncFolderChanged()
        {
            SyncFolder();
            using (Handling<DisableSyncIntentHandler>())
            {
                App.EventService.Publish(new DisableSyncIntent(ToggleSyncSource.FromSyncFolderChangeEvent));
                Assert.True(Poll(() => !Get<ICustomerSettings>().AppMode.HasFlag(AppMode.Sync)));
            }
            Run(typeof(EnsureSyncFolderIsValidTask));
            Assert.False(Get<ICustomerSettings>().AppMode.HasFlag(AppMode.Sync));
        }

        [Fact]
        public void AnUnselectedSyncedFolderGoneFromTheCloudIsDeletedLocally()
        {
            var local = Directory.CreateDirectory(Path.Combine(SyncFolder(), "unselected")).FullName;
            var db = Get<IFilesSyncDatabase>();
            var record = new FilesSyncRecord(new DirectoryInfo(local).CreateFileSystemObject()) { NodeId = "gone-from-the-cloud", Status = SyncStatus.Waiting, TransferType = SyncTransferType.Delete, CloudStatus = CloudStatus.Synced, LastSynced = DateTimeOffset.Now };
            Assert.True(db.SaveFile(record));
            Assert.True(db.SaveRecord(new ExcludedFolderRecord { Path = Amazon.CloudDrive.Helpers.PathEx.NormalizePathWithTrailingSlash(local), NodeId = record.NodeId, Name = "unselected" }));
            // A file in a sibling folder whose name begins with this folder's name keeps its record.
            var kept = Path.Combine(Directory.CreateDirectory(local + "-kept").FullName, "kept.txt");
            File.WriteAllText(kept, "kept bytes");
            Assert.True(db.SaveFile(new FilesSyncRecord(new FileInfo(kept).CreateFileSystemObject()) { Status = SyncStatus.Synced, TransferType = SyncTransferType.Upload }));
            // As the sync context resolves a queued record whose node is in neither database any more.
            var op = Get<Amazon.CloudDrive.Services.FilesSync.SyncResolver.IResolver>().GetOperation(null, null, record, new SyncEvent(EventSource.Database, ChangeType.Unknown), CancellationToken.None).Result;
            Assert.IsType<Amazon.CloudDrive.Services.FilesSync.Operations.DeleteLocalFolderOperation>(op);
            op.Run(Get<ISyncContext>(), CancellationToken.None).Wait();
            Assert.False(Directory.Exists(local));
            Assert.NotNull(db.GetFileByLocalPath(kept));
        }

        // A sync folder set up as onboarding sets it, with sync mode on.
        static string SyncFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "solrabex-sync-" + Guid.NewGuid().ToString("N"));
            Assert.True(Get<IAppSyncFolder>().Create(folder).Result);
            Get<ICustomerSettings>().AppMode |= AppMode.Sync;
            Run(typeof(EnsureRootNodeIsInCloudAndSyncDatabasesTask));
            return folder;
        }

        // The sync workers as sync mode starts them; stopping them fails the test if one crashed.
        static IDisposable SyncWorkers()
        {
            var errors = new List<Exception>();
            var workers = new IWorker[] { Get<SyncWorker>(), Get<SyncWatcherWorker>(), Get<SyncReconciliationWorker>(), Get<FileScannerService>() };
            foreach (var worker in workers)
            {
                worker.UnhandledException = errors.Add;
                Assert.True(worker.Start().Result);
            }
            return Disposable(() =>
            {
                foreach (var worker in workers.Reverse())
                {
                    worker.Stop().Wait();
                }
                Get<ICustomerSettings>().AppMode &= ~AppMode.Sync;
                Assert.Empty(errors);
            });
        }

        static IDisposable Handling<T>() where T : ICloudDriveEventHandler
        {
            var handler = Get<IEnumerable<ICloudDriveEventHandler>>().OfType<T>().Single();
            handler.Subscribe(App.EventService);
            return Disposable(handler.Unsubscribe);
        }

        static void Run(Type task) => ((IStartupTask)App.DependencyLocator.GetService(task)).Run(StartupContext.Parse(new[] { "--enable=sync" })).Wait();

        static IDisposable Disposable(Action a) => System.Reactive.Disposables.Disposable.Create(a);

        static bool Poll(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        // The app's container, its settings pointing every host at a stand-in server, and a customer
        // signed in there (the refresh token stored the way the app stores it).
        static StandInServer SignedIn()
        {
            var server = new StandInServer();
            var settings = Path.Combine(Constants.LocalStoragePath, "app-settings.json");
            Directory.CreateDirectory(Constants.LocalStoragePath);
            var hosts = new JObject { ["NotificationsEndpoint"] = server.Url + "/v1/desktop/notifications", ["EnableBacktrace"] = false };
            foreach (var key in new[] { "CloudDriveDiscoveryUrl", "TokenServiceUrl", "SettingsCdnUrl", "KillSwitchUrl", "DownloadsUrl", "UpdatesUrl", "InstallerUrl", "DetLogsUrl", "DeviceMetricsUrl", "CrashReportsUrl" })
            {
                hosts[key] = server.Url;
            }
            hosts["SignInPageUrlFormat"] = server.Url + "/ap/signin?";
            // Sync looks at its queue every 5 s (a remote setting; a minute by default), so a test waits seconds for it.
            hosts["SyncPollIntervalInSeconds"] = 5;
            File.WriteAllText(settings, hosts.ToString());
            if (App.DependencyLocator == null)
            {
                App.BootstrapDependencyInjection();
                App.BootstrapDirectories();
                App.BootstrapLogger();
                App.BootstrapMetricsService();
            }
            for (var i = 0; i < 100 && App.Settings.TokenServiceUrl != server.Url; i++)
            {
                Thread.Sleep(50);
            }

            var verifier = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var landing = http.GetAsync($"{server.Url}/ap/signin?code_challenge={challenge}&code_challenge_method=S256").Result.Headers.Location.ToString();
            var code = landing.Substring(landing.IndexOf("authorization_code=", StringComparison.Ordinal) + "authorization_code=".Length);
            var token = JObject.Parse(http.PostAsync(server.Url + "/auth/token", new FormUrlEncodedContent(new[]
            {
                KeyValuePair("grant_type", "authorization_code"), KeyValuePair("code", Uri.UnescapeDataString(code)), KeyValuePair("code_verifier", verifier)
            })).Result.Content.ReadAsStringAsync().Result);
            Get<ITokenProvider>().SetRefreshToken(new AmazonRefreshToken((string)token["refresh_token"]));
            foreach (var task in new[] { typeof(CustomerAutofacRegistrationTask), typeof(InitializeDatabasesTask), typeof(ColdBootFoldersTask) })
            {
                Run(task);
            }
            return server;
        }

        static System.Collections.Generic.KeyValuePair<string, string> KeyValuePair(string k, string v) => new System.Collections.Generic.KeyValuePair<string, string>(k, v);
    }
}
