/*
 * Runs end-to-end tests of backup, restore and the drive window against the app's own dependency
 * container, with every service URL aimed at a local HTTP server. BackupFixture builds that
 * signed-in container once per test class. It writes a settings file with the server's Url, signs
 * in through the login window, runs the availability and customer-registration startup tasks, and
 * finds the drive's root node. Tests start only the workers they need through StartWorkers. They
 * then act through the same handlers, view models and services the UI uses, and poll with WaitFor
 * until the databases, the server or the local disk show the result. HeldWalker and
 * ColdBootingStatus replace single services so a test can control walks or count subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Login;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.StartupTasks;
using Autofac;
using SQLite;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>The app's container, a signed-in customer, hosts pointing at a stand-in server, backup workers started as startup starts them.</summary>
    public sealed class BackupFixture : IDisposable
    {
        /// <summary>
        /// Created with the fixture, so its Url exists before the settings file below is written.
        /// The tests' own HttpClient calls use the same Url.
        /// </summary>
        public readonly StandInServer Server = new StandInServer();

        /// <summary>
        /// Each later step resolves services from the container built by the earlier steps, so the
        /// steps must stay in this order. Any failed assertion here fails every test in the class.
        /// </summary>
        public BackupFixture()
        {
            // The storage folder must exist before the settings file is written into it.
            Directory.CreateDirectory(Constants.LocalStoragePath);
            // Points discovery, the sign-in page, the token service and downloads all at the
            // server's Url. In the interpolated string, each doubled brace becomes a single
            // literal brace of the JSON object.
            File.WriteAllText(Path.Combine(Constants.LocalStoragePath, "app-settings.json"), $"{{\"CloudDriveDiscoveryUrl\":\"{Server.Url}\","
                + $"\"SignInPageUrlFormat\":\"{Server.Url}/ap/signin?\",\"TokenServiceUrl\":\"{Server.Url}\",\"DownloadsUrl\":\"{Server.Url}\"}}");
            // Removes any refresh token left in storage; File.Delete raises no error when the file
            // does not exist.
            File.Delete(Path.Combine(Constants.LocalStoragePath, "refresh-token"));
            App.BootstrapDependencyInjection();
            // App keeps its container in a private static field, read here by reflection only
            // after BootstrapDependencyInjection has run. If the field is renamed, GetField
            // returns null and this line throws.
            C = (IContainer)typeof(App).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Directories and the metrics service are set up before sign-in resolves any service.
            App.BootstrapDirectories();
            App.BootstrapMetricsService();
            // A constructor cannot await, so the async work is run to completion here.
            // GetAwaiter().GetResult() rethrows the original exception, not an AggregateException.
            SignIn().GetAwaiter().GetResult();
            // Runs the availability startup task with an empty argument list; the detector must
            // then report the service reachable before customer registration runs.
            C.Resolve<ServiceAvailabilityTask>().Run(StartupContext.Parse(new string[0])).GetAwaiter().GetResult();
            Assert.True(C.Resolve<IServiceDetector>().IsAvailable);
            // ICloudDriveService is resolved only after this customer-registration task has run.
            C.Resolve<CustomerAutofacRegistrationTask>().Run(StartupContext.Parse(new string[0])).GetAwaiter().GetResult();
            Drive = C.Resolve<ICloudDriveService>();
            // Finds the root folder by a node query; Single throws unless exactly one node
            // matches. Tests use this id as the destination of their schedules and uploads.
            Root = Drive.ListNodes("isRoot:true").Result.Data.Data.Single().NodeId;
        }

        /// <summary>
        /// Renews the access token, and answers the auth portal request with the login window while
        /// it does.
        /// </summary>
        async Task SignIn()
        {
            var auth = C.Resolve<IAuthService>();
            // The subscription lives only for the renewal. The using block disposes it once
            // RenewAccessTokenAsync returns, so later portal requests no longer reach this
            // handler.
            using (auth.ShowingAuthPortal.Subscribe(async e =>
            {
                var window = C.Resolve<LoginWindowController>();
                window.ShowWindow(null);
                // Marks the request handled with whatever the login window's completion yields.
                e.SetHandled(await window.LoginCompletion());
            }))
            {
                // The renewed token must have a value; a failed sign-in stops the fixture here.
                Assert.True((await auth.RenewAccessTokenAsync()).HasValue);
            }
        }

        /// <summary>
        /// Set once in the constructor; every test resolves its services from this container.
        /// </summary>
        public IContainer C { get; }

        public ICloudDriveService Drive { get; }

        /// <summary>
        /// Node id of the drive's root folder, found by the isRoot query.
        /// </summary>
        public string Root { get; }

        /// <summary>Runs the startup list's worker tasks of the given workers, as StartupTaskManager runs them.</summary>
        public void StartWorkers(params Type[] workers)
        {
            // The startup task list is a private static array on StartupTaskManager. It is read by
            // reflection so the tests run the same closed generic task types the app's startup
            // runs.
            var tasks = (Type[])typeof(StartupTaskManager).GetField("Tasks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Keeps only generic task types whose first type argument is one of the requested
            // workers; non-generic entries are skipped. Tasks run in the array's order, not the
            // order of the arguments. A requested worker with no entry starts nothing and raises
            // no error.
            foreach (var t in tasks.Where(t => t.IsGenericType && workers.Contains(t.GetGenericArguments()[0])))
            {
                // Each task is resolved from the container, so its dependencies come from the
                // app's registrations. It then runs to completion before the next one starts.
                var task = (IStartupTask)C.Resolve(t);
                task.Run(StartupContext.Parse(new string[0])).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The four workers the backup tests rely on: account refresh, the uploader, the folder
        /// watcher and the scanner.
        /// </summary>
        public void StartBackupWorkers() => StartWorkers(typeof(Amazon.CloudDrive.Services.CloudDrive.Workers.CloudDriveAccountRefreshWorker),
            typeof(Amazon.CloudDrive.Services.ManualUpload.BackupUploaderWorker), typeof(BackupWatcherWorker), typeof(BackupScannerWorker));

        /// <summary>An intent handler with the app's registrations (the event handler worker needs every handler to resolve).</summary>
        public THandler Handler<THandler>() => C.BeginLifetimeScope(b => b.RegisterType<THandler>()).Resolve<THandler>();

        /// <summary>
        /// xUnit calls this once, after the last test of the class has run.
        /// </summary>
        public void Dispose()
        {
            // Every worker is stopped and waited for before the server is disposed, so the workers
            // finish while the server still answers.
            C.Resolve<Amazon.CloudDrive.Infrastructure.State.Workers.IWorkersStateMachine>().StopAll().Wait();
            // Disposed last, after every worker has stopped.
            Server.Dispose();
        }
    }

    /// <summary>
    /// One BackupFixture is shared by all tests in the class, so started workers, saved schedules
    /// and upload rows carry over between tests. Each test therefore uses its own folders and
    /// GUID-based names.
    /// </summary>
    public class BackupRestoreTests : IClassFixture<BackupFixture>
    {
        readonly BackupFixture _f;

        public BackupRestoreTests(BackupFixture f) => _f = f;

        /// <summary>
        /// Makes a new, empty folder under the test home.
        /// </summary>
        static string TempFolder()
        {
            // A GUID in "N" format is 32 hex digits with no dashes, so folder names never collide
            // between calls or tests.
            var path = Path.Combine(TestEnvironment.Home, "t3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Polls a condition every 100 ms until it holds or the deadline passes; the failing
        /// assertion names what was awaited. With the default 20 seconds, a condition that never
        /// holds is checked about 200 times before the test fails.
        /// </summary>
        static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            // The deadline is fixed once, in UTC, before the first check, so a local clock change
            // cannot shift it.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked before any sleep, so a condition already true returns at
            // once.
            while (!condition())
            {
                // Checked only after the condition has failed, so a condition that turns true on
                // the last poll still passes.
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                System.Threading.Thread.Sleep(100);
            }
        }

        [Fact]
        public void TheNodeTableStoresANodeThroughItsMapperAndRefusesADuplicateKey()
        {
            // Uses its own database file in a fresh folder, apart from the app's database.
            var path = Path.Combine(TempFolder(), CloudDriveDatabase.DatabaseName);
            // The customer info comes from the signed-in container; the file path is the one given
            // here.
            var db = new CloudDriveDatabase(_f.C.Resolve<ICustomerInfo>(), new AppInfo(), path);
            var node = new Node { NodeId = "n1", Name = "Holiday.jpg", Kind = "FILE", Status = NodeStatus.Available, Parents = new List<string> { "root" }, Labels = new List<string>() };
            // ContentProperties is set through its members, so a new Node must already hold a
            // ContentProperties object.
            node.ContentProperties.MD5 = "abc";
            node.ContentProperties.Size = 42;

            // Round trip: the saved row must read back with name, kind, MD5 and size intact, its
            // parents restored, and the node listed as a child of "root".
            Assert.True(db.SaveNode(node));
            var read = db.GetNodeByNodeId("n1");
            Assert.Equal(("Holiday.jpg", "FILE", "abc", 42L), (read.Name, read.Kind, read.ContentProperties.MD5, read.ContentProperties.Size));
            Assert.Equal(new[] { "root" }, read.Parents);
            Assert.Equal("n1", db.GetChildNodes("root")[0].NodeId);

            // The ReadWrite flags do not include Create, so this connection opens only the file
            // that SaveNode has already written.
            using var conn = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite);
            // sqlite-net's own Insert of the same node hits the key of the row saved above, which
            // sqlite-net reports as UniqueConstraintViolationException.
            Assert.Throws<UniqueConstraintViolationException>(() => conn.Insert(node));
        }

        /// <summary>An album change from the changes feed that has lost its last label and cover leaves the album with none.</summary>
        [Fact]
        public void AChangeThatRemovesANodesLastLabelAndCoverLeavesItNone()
        {
            var path = Path.Combine(TempFolder(), CloudDriveDatabase.DatabaseName);
            var db = new CloudDriveDatabase(_f.C.Resolve<ICustomerInfo>(), new AppInfo(), path);
            // Builds one changes-feed item for album a1, with the given JSON fragments placed
            // inside its labels and covers arrays. An empty string gives an empty array, so
            // Album("", "") sends [] for both.
            Newtonsoft.Json.Linq.JObject Album(string labels, string covers) => Newtonsoft.Json.Linq.JObject.Parse(
                "{\"id\":\"a1\",\"name\":\"Trip\",\"kind\":\"VISUAL_COLLECTION\",\"status\":\"AVAILABLE\",\"parents\":[],\"labels\":[" + labels + "],\"collectionProperties\":{\"covers\":[" + covers + "]}}");

            // A separate read-only connection counts label rows directly in node_labels, while
            // covers are counted through GetCovers; the tuple lets both be compared at once.
            using var conn = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly);
            (int, int) LabelsAndCovers() => (conn.ExecuteScalar<int>("select count(*) from node_labels where node_id = 'a1'"), db.GetCovers("a1").Count());

            // The first change carries one label and one cover, which gives (1, 1).
            Assert.True(db.SaveNodeChanges(new[] { Album("\"trip\"", "{\"id\":\"p1\",\"ownerId\":\"o1\"}") }, false));
            Assert.Equal((1, 1), LabelsAndCovers());
            // A second change for the same id with empty arrays must remove the stored label and
            // cover, not keep the old ones.
            Assert.True(db.SaveNodeChanges(new[] { Album("", "") }, false));

            Assert.Equal((0, 0), LabelsAndCovers());
        }

        [Fact]
        public void AScheduledFolderIsScannedAndItsFilesUploaded()
        {
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "scheduled backup " + Guid.NewGuid());
            // Workers start before the schedule is saved, so the scan request below is served.
            _f.StartBackupWorkers();
            // ContentFilter.Everything lets a text file through, unlike the photos-only filter of
            // the last test.
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Everything };
            Assert.True(_f.C.Resolve<ISchedulesManager>().SaveScheduleRecord(record, ScheduleError.None));

            // A quick scan of this record; the rows it queues in the upload database carry the
            // schedule id.
            _f.C.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));

            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            // Two stages are awaited: first a queued row of any status for the schedule, then a
            // Completed row ending in notes.txt. A timeout message therefore shows which stage
            // stalled.
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId).Any(), "the scan to queue the file");
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId, transferStatus: TransferStatus.Completed).Any(u => u.Path.EndsWith("notes.txt")), "the upload");
            // The server's name query must list the node, so the upload reached the server and not
            // only the local record.
            Assert.Contains(_f.Drive.ListNodes("name:notes.txt").Result.Data.Data, n => n.Name == "notes.txt");

            // A file added later is seen by the folder watcher, scanned and uploaded.
            File.WriteAllText(Path.Combine(folder, "added.txt"), "watched " + Guid.NewGuid());
            // No scan is requested for added.txt; only the folder watcher started by
            // StartBackupWorkers can queue it.
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId, transferStatus: TransferStatus.Completed).Any(u => u.Path.EndsWith("added.txt")), "the watched file's upload");
        }

        /// <summary>A backup's other-files stats add up its folders and its other files, and its totals count each once.</summary>
        [Fact]
        public void ABackupsOtherFileStatsHoldItsFoldersAndItsOtherFilesAndItsTotalsCountEachOnce()
        {
            var folder = TempFolder();
            // The tree is the schedule folder, its sub folder and one file, which gives the three
            // completed uploads counted below.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "notes.txt"), "stats " + Guid.NewGuid());
            _f.StartBackupWorkers();
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Everything };
            Assert.True(_f.C.Resolve<ISchedulesManager>().SaveScheduleRecord(record, ScheduleError.None));
            _f.C.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));
            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            // Count() == 3 rather than Any(): all three rows must be completed before the stats
            // are read.
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId, transferStatus: TransferStatus.Completed).Count() == 3, "the two folders and the file uploaded");

            // The folders come as one row of the database's stats, the file as another; both fall to other files.
            var state = _f.C.Resolve<Amazon.CloudDrive.Infrastructure.State.Transfer.IGlobalBackupTransferState>();
            // Filled by TryGetValue inside the wait, so the assertion after it reads the same
            // state object.
            Amazon.CloudDrive.Infrastructure.State.Transfer.IScheduledBackupTransferState backup = null;
            WaitFor(() =>
            {
                // Refresh is called on every poll, so each check sees current totals rather than
                // the ones from the last poll.
                state.Refresh();
                // Holds only once the schedule has an entry and its other-files count reaches 3:
                // the two folders plus the text file.
                return state.ScheduledBackupTransferStates.TryGetValue(record.ScheduleId, out backup) && backup.OtherStats.CompletedCount == 3;
            }, "the other-files stats to hold all three");
            // The overall count must also be 3, not 6, so items counted under other files are not
            // counted a second time.
            Assert.Equal(3, backup.Stats.CompletedCount);
        }
        /// <summary>The Restore tab downloads a cloud folder, and an album made in the cloud by another device, into the chosen folder.</summary>
        [Fact]
        public void TheRestoreTabDownloadsACloudFolderAndAnAlbumIntoTheChosenFolder()
        {
            // A GUID-suffixed name keeps this cloud folder apart from folders left by other tests.
            var folder = _f.Drive.CreateFolder(new CloudDriveFolderMetadata { Name = "Trip-" + Guid.NewGuid().ToString("N"), Parents = new() { _f.Root } }).Result.Data;
            var bytes = System.Text.Encoding.UTF8.GetBytes("restore me " + Guid.NewGuid());
            // The upload declares its MD5 as lowercase hex; Convert.ToHexString yields uppercase,
            // hence ToLowerInvariant. The photo's parent is the new folder, so the folder download
            // must bring back a.jpg.
            var photo = _f.Drive.CreateFile<UploadResponseNode>(new CloudDriveFileMetadata { Name = "a.jpg", Parents = new() { folder.NodeId }, Md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(bytes)).ToLowerInvariant() }, new MemoryStream(bytes)).Result.Data;
            // The photos app's calls: an album, and the photo added to it.
            using var http = new System.Net.Http.HttpClient { BaseAddress = new Uri(_f.Server.Url + "/drive/v1/") };
            // Direct calls to the server need the same bearer token the signed-in app holds.
            http.DefaultRequestHeaders.Authorization = new("Bearer", _f.C.Resolve<ITokenProvider>().GetAccessToken().Value);
            var albumName = "Album-" + Guid.NewGuid().ToString("N");
            // POST nodes creates the album, and its id is read from the JSON reply. Nothing saves
            // the album locally, so the app can learn of it only through the changes worker
            // started below.
            var albumId = (string)Newtonsoft.Json.Linq.JObject.Parse(http.PostAsync("nodes", new System.Net.Http.StringContent($"{{\"name\":\"{albumName}\",\"kind\":\"VISUAL_COLLECTION\"}}")).Result.Content.ReadAsStringAsync().Result)["id"];
            // Adds the photo to the album; EnsureSuccessStatusCode fails the test on any
            // non-success reply.
            http.PatchAsync($"nodes/{albumId}/children", new System.Net.Http.StringContent($"{{\"op\":\"add\",\"value\":[\"{photo.NodeId}\"]}}")).Result.EnsureSuccessStatusCode();
            // The changes worker brings the album into the local database; the downloader worker
            // carries out the downloads the tab requests.
            _f.StartWorkers(typeof(Amazon.CloudDrive.Services.CloudDrive.Workers.CloudDriveGetChangesWorker), typeof(Amazon.CloudDrive.Services.ManualDownload.ManualDownloaderWorker));
            var picker = _f.C.Resolve<CloudDriveDownloadViewModel>();
            // The tab is given this picker, whose selected node is the new folder.
            picker.CloudDrivePickerViewModel.SelectedNodeId = folder.NodeId;
            var destination = TempFolder();
            var tab = _f.C.Resolve<Amazon.CloudDrive.UI.DriveWindow.RestoreTab.RestoreTabViewModel>();
            // Cancel in the destination panel gives no folder, and the tab starts nothing.
            AppKit.NSSavePanel.Answer = _ => (nint)(long)AppKit.NSModalResponse.Cancel;
            try
            {
                Assert.Equal(string.Empty, tab.GetDownloadLocation());
            }
            finally
            {
                // Cleared even when the assertion fails, so later tests get the panel's normal
                // behaviour.
                AppKit.NSSavePanel.Answer = null;
            }

            // The destination is passed directly here, so no panel is involved.
            Assert.True(tab.StartFolderDownload(picker, destination));

            // Downloads land in a subfolder named by the localized download-folder string inside
            // the destination, and then under the cloud folder's own name.
            var downloads = Path.Combine(destination, Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_download_foldername);
            WaitFor(() => File.Exists(Path.Combine(downloads, folder.Name, "a.jpg")), "the downloaded file");
            // A byte-for-byte comparison shows that the content came back, not only the file name.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(downloads, folder.Name, "a.jpg")));

            // "Download albums" is offered on this macOS; the album picker lists the album once the changes bring it.
            Assert.True(tab.AlbumDownloadsEnabled);
            var albums = picker.AlbumPickerViewModel;
            // LoadAlbums is run again on every poll because the album appears only after the
            // changes worker stores it; one load taken too early would never list it.
            WaitFor(() => { albums.LoadAlbums().Wait(); return albums.Albums.Any(a => a.AlbumMetadata.NodeID == albumId); }, "the album in the picker");
            // Single throws if the album is listed twice.
            albums.SelectedAlbums.Add(albums.Albums.Single(a => a.AlbumMetadata.NodeID == albumId));

            Assert.True(tab.StartAlbumDownload(picker, destination));

            // The album's photo goes to a folder named after the album, beside the cloud folder's
            // download.
            WaitFor(() => File.Exists(Path.Combine(downloads, albumName, "a.jpg")), "the album's photo");
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(downloads, albumName, "a.jpg")));
        }
        /// <summary>An album's covers made ready are set on the main thread when the picker's three-second batch is due.</summary>
        [Fact]
        public void AnAlbumsReadyCoversAreSetOnTheMainThreadWhenTheirBatchIsDue()
        {
            // The photos app's call makes an album; the cloud's changes would bring it to the database.
            using var http = new System.Net.Http.HttpClient { BaseAddress = new Uri(_f.Server.Url + "/drive/v1/") };
            // Direct calls to the server carry the signed-in app's bearer token.
            http.DefaultRequestHeaders.Authorization = new("Bearer", _f.C.Resolve<ITokenProvider>().GetAccessToken().Value);
            var albumId = (string)Newtonsoft.Json.Linq.JObject.Parse(http.PostAsync("nodes", new System.Net.Http.StringContent($"{{\"name\":\"Album-{Guid.NewGuid():N}\",\"kind\":\"VISUAL_COLLECTION\"}}")).Result.Content.ReadAsStringAsync().Result)["id"];
            // The album is fetched and saved straight into the local database, so the picker can
            // list it without waiting for any changes worker.
            Assert.True(_f.C.Resolve<ICloudDriveDatabase>().SaveNode(_f.Drive.GetNode(albumId).Result.Data));
            using var picker = _f.C.Resolve<Amazon.CloudDrive.UI.AlbumPicker.AlbumPickerViewModel>();
            picker.LoadAlbums().Wait();
            // Null until the album row first raises PropertyChanged; then it records whether that
            // change ran on the main thread.
            bool? onMainThread = null;
            // The handler reads NSThread.IsMain on the thread that raised the change, so the value
            // shows where the covers were set.
            picker.Albums.Single(a => a.AlbumMetadata.NodeID == albumId).PropertyChanged += (_, e) => onMainThread = Foundation.NSThread.IsMain;

            // Publishing the ready event with an empty-album cover is all that starts the update.
            _f.C.Resolve<IEventService>().Publish(new Amazon.CloudDrive.Services.Events.Models.AlbumCoversReadyEvent(albumId, Amazon.CloudDrive.Services.Photos.Cover.AsEmptyAlbum()));

            // The 20-second default wait leaves room for the three-second batch.
            WaitFor(() => onMainThread.HasValue, "the covers set");
            // Assert.True on a bool? passes only for true.
            Assert.True(onMainThread);
        }
        [Fact]
        public void FirstRunSetupBacksUpTheChosenPicturesFolder()
        {
            // The Pictures folder is made under the test home, with one photo, so the setup finds
            // it available.
            Directory.CreateDirectory(Path.Combine(TestEnvironment.Home, "Pictures"));
            File.WriteAllText(Path.Combine(TestEnvironment.Home, "Pictures", "beach.jpg"), "jpeg " + Guid.NewGuid());
            // The container supplies a factory that takes the window source; FirstTimeOpened is
            // the first-launch case.
            var vm = _f.C.Resolve<Func<Amazon.CloudDrive.UI.FtueWindow.FtueWindowSource, Amazon.CloudDrive.UI.FtueWindow.FtueWindowViewModel>>()(Amazon.CloudDrive.UI.FtueWindow.FtueWindowSource.FirstTimeOpened);
            // The folder's path is the failure message, so a failure shows where the folder was
            // looked for.
            Assert.True(vm.Pictures.Available, vm.Pictures.Path);
            _f.StartBackupWorkers();
            // Waits until account info is no longer being fetched before choosing the folder.
            WaitFor(() => !vm.IsFetchingAccountInfo, "the folder page (account info)");
            vm.Pictures.Selected = true;

            // Completing setup saves the schedule; the checks below read it back by the Pictures
            // path.
            vm.OnFtueCompleted().Wait();

            var schedule = _f.C.Resolve<ISchedulesManager>().GetScheduleRecordByPath(vm.Pictures.Path);
            Assert.NotNull(schedule.DestinationNodeId);
            // Setup makes a folder named Backup on the drive; Single fails if there is none or
            // more than one.
            Assert.Equal("Backup", _f.Drive.ListNodes("name:Backup").Result.Data.Data.Single().Name);
            // The new schedule's scan must queue at least one row.
            WaitFor(() => _f.C.Resolve<IManualUploadDatabase>().GetAll(filterScheduleId: true, scheduleId: schedule.ScheduleId).Any(), "the scan of the new backup");
        }
        [Fact]
        public void PauseAllStopsEveryScheduleAndResumeAllScansAndUploadsAgain()
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            var schedules = _f.C.Resolve<ISchedulesManager>();
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Everything };
            Assert.True(schedules.SaveScheduleRecord(record, ScheduleError.None));

            // The pause handler's task is waited for; the stored record must then read as paused.
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.PauseAllBackupsIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.PauseAllBackupsIntent()).Wait();
            Assert.True(schedules.GetScheduleRecordById(record.ScheduleId).IsPaused);

            // Written while the schedule is paused, so it can upload only after the resume.
            File.WriteAllText(Path.Combine(folder, "later.txt"), "after resume " + Guid.NewGuid());
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.ResumeAllBackupsIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.ResumeAllBackupsIntent());
            Assert.False(schedules.GetScheduleRecordById(record.ScheduleId).IsPaused);
            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            // A Completed row for later.txt shows that resuming brought back both scanning and
            // uploading.
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId, transferStatus: TransferStatus.Completed).Any(u => u.Path.EndsWith("later.txt")), "the upload after resume");
        }
        [Fact]
        public void SavingTheBackupConfigurationWindowStoresTheScheduleAndScansIt()
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "doc.txt"), "configured " + Guid.NewGuid());
            var vm = _f.C.Resolve<Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews.BackupConfigurationViewModel>();
            // Loads the window's default settings for a backup item of this folder, then sets the
            // root as destination, as the user would before saving.
            vm.LoadConfiguration(Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews.BackupConfigurationParams.Default(new Amazon.CloudDrive.UI.DriveWindow.DesktopBackup.ScheduledBackupItem(folder))).Wait();
            vm.SetDestination(_f.Root).Wait();

            // ApplyAndClose is the close action that stores the configuration.
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.ConfigureBackupActionIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.ConfigureBackupActionIntent
            {
                CloseActionType = Amazon.CloudDrive.UI.Intents.CloseAction.ApplyAndClose,
                BackupConfigurationViewModel = vm,
            }).Wait();

            // The schedule is looked up by the folder path it was configured for.
            var schedule = _f.C.Resolve<ISchedulesManager>().GetScheduleRecordByPath(folder);
            Assert.Equal(_f.Root, schedule.DestinationNodeId);
            // Any queued row for the schedule shows that saving also requested a scan.
            WaitFor(() => _f.C.Resolve<IManualUploadDatabase>().GetAll(filterScheduleId: true, scheduleId: schedule.ScheduleId).Any(), "the requested scan");
        }
        [Fact]
        public void FilesDroppedOnTheDriveWindowAreUploadedOnceToTheDefaultFolderAndClearedWhenDone()
        {
            _f.StartBackupWorkers();
            var file = Path.Combine(TempFolder(), "dropped-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "dropped");

            // Dropping through the default-folder option makes a one-time upload.
            _f.C.Resolve<Amazon.CloudDrive.Services.DragDrop.DefaultFolderBackupOption>().OnDrop(new[] { file }).Wait();

            // The drop's files go to a folder named by the first entry of
            // Constants.DefaultDragDropDestination, directly under the root; Single fails if it is
            // missing or doubled.
            var folder = _f.Drive.ListChildren(_f.Root).Result.Data.Data.Single(n => n.Name == Constants.DefaultDragDropDestination[0]);
            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            // Matches the exact path, which is unique to this run through the GUID in the file
            // name.
            WaitFor(() => uploads.GetAll(transferStatus: TransferStatus.Completed, filterScheduleId: true).Any(u => u.Path == file), "the one-time upload");
            Assert.Contains(_f.Drive.ListChildren(folder.NodeId).Result.Data.Data, n => n.Name == Path.GetFileName(file));

            // Clearing completed uploads must remove the row itself, not only change its status.
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.ClearCompletedUploadsIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.ClearCompletedUploadsIntent()).Wait();
            Assert.DoesNotContain(uploads.GetAll(filterScheduleId: true), u => u.Path == file);
        }
        [Fact]
        public void CancellingOneTimeUploadsWhileTransfersArePausedLeavesTheDroppedFileUnsent()
        {
            _f.StartBackupWorkers();
            var machine = _f.C.Resolve<Amazon.CloudDrive.Infrastructure.State.Workers.IWorkersStateMachine>();
            var file = Path.Combine(TempFolder(), "cancelled-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "never sent");
            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            // Pausing all workers first keeps the dropped file queued, so it can be cancelled
            // before any upload starts.
            Assert.True(machine.PauseAll(Amazon.CloudDrive.Infrastructure.State.Workers.PauseSource.UserPaused).Result);
            try
            {
                _f.C.Resolve<Amazon.CloudDrive.Services.DragDrop.DefaultFolderBackupOption>().OnDrop(new[] { file }).Wait();
                // The row must exist before the cancel command can act on it.
                WaitFor(() => uploads.GetAll(filterScheduleId: true).Any(u => u.Path == file), "the queued file");

                // As the one-time row's menu and its details view do.
                _f.C.Resolve<Amazon.CloudDrive.UI.Commands.CancelManualUploadsCommand>().Execute(null);

                // Single: the drop must have queued exactly one row for this path.
                WaitFor(() => uploads.GetAll(filterScheduleId: true).Single(u => u.Path == file).Status == TransferStatus.Canceled, "the canceled upload");
            }
            finally
            {
                // Resumed in finally, so later tests sharing the fixture find the workers running.
                machine.ResumeAll(Amazon.CloudDrive.Infrastructure.State.Workers.PauseSource.UserPaused).Wait();
            }
        }
        /// <summary>
        /// Each case answers the confirmation alert with a button code and states whether the
        /// schedule should survive: 1000 ends with the schedule deleted, 1001 keeps it.
        /// </summary>
        [Theory]
        [InlineData(1000, false)]
        [InlineData(1001, true)]
        public void RemovingABackupAsksFirstAndDeletesItsScheduleOnlyOnYes(int button, bool kept)
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            var schedules = _f.C.Resolve<ISchedulesManager>();
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Everything };
            Assert.True(schedules.SaveScheduleRecord(record, ScheduleError.None));
            var item = new Amazon.CloudDrive.UI.DriveWindow.DesktopBackup.ScheduledBackupItem(folder);
            // The item is filled from the saved record, so it carries the record's schedule id.
            item.FromScheduleRecord(record);
            var asked = 0;
            // The hook counts how often the alert is shown and returns the case's button.
            AppKit.NSAlert.Answer = _ => { asked++; return button; };
            try
            {
                _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.RemoveBackupItemIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.RemoveBackupItemIntent(item)).Wait();
            }
            finally
            {
                // Cleared even if the handler throws, so other tests get the normal alert.
                AppKit.NSAlert.Answer = null;
            }

            // Exactly one question is asked, whichever button answers it.
            Assert.Equal(1, asked);
            // GetScheduleRecordById returns null once the schedule is deleted, so comparing with
            // kept covers both cases.
            Assert.Equal(kept, schedules.GetScheduleRecordById(record.ScheduleId) != null);
        }
        /// <summary>A backup's scan cancelled (as saving or removing the backup does) holds its schedule until it ends, so file events
        /// for the schedule, during it and after it, are never walked alongside another scan of the schedule.</summary>
        [Fact]
        public void ACancelledScanHoldsItsScheduleUntilItEndsSoNoTwoScansOfTheScheduleWalkAtOnce()
        {
            var folder = TempFolder();
            var file = Path.Combine(folder, "event.txt");
            File.WriteAllText(file, "event");
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Everything };
            // Counts concurrent walks; each walk stays pending until Release.
            var walker = new HeldWalker();
            // HeldWalker replaces the file system walker in this scope only. EnumerationService is
            // registered here as well, so it resolves with that walker.
            using var scope = _f.C.BeginLifetimeScope(b =>
            {
                b.RegisterInstance<Amazon.CloudDrive.Services.FileSystem.IFileSystemWalker>(walker);
                b.RegisterType<Amazon.CloudDrive.Services.Enumeration.EnumerationService>();
            });
            var scans = scope.Resolve<Amazon.CloudDrive.Services.Enumeration.EnumerationService>();

            scans.ProcessFileEvent(file, TargetType.File, record); // its walk is held
            // Cancellation is waited for while the first walk stays held, since only Release can
            // end that walk.
            scans.CancelScheduleEnumeration(record).Wait();
            // A second event during the cancelled scan must not walk beside it; if it did,
            // MostAtOnce would reach 2.
            scans.ProcessFileEvent(file, TargetType.File, record);
            walker.Release(); // the cancelled scan ends
            // The third event is sent only after no schedule is enumerating.
            WaitFor(() => !scans.IsAnyScheduleEnumerating, "the cancelled scan's end");
            scans.ProcessFileEvent(file, TargetType.File, record);
            // Releases every walk still held, including any started by the later events, so no
            // walk is left waiting.
            while (walker.Release()) { }

            // A peak of 1 means no two walks of the schedule ever overlapped.
            Assert.Equal(1, walker.MostAtOnce);
        }

        // Each walk is held until released, the oldest first, and returns nothing.
        sealed class HeldWalker : Amazon.CloudDrive.Services.FileSystem.IFileSystemWalker
        {
            /// <summary>
            /// Pending walks in start order; the list also serves as the lock for Walking and
            /// MostAtOnce.
            /// </summary>
            readonly List<TaskCompletionSource<IEnumerable<Amazon.CloudDrive.Services.FileSystem.WalkedFileSystemObject>>> _held = new();
            /// <summary>
            /// Walking counts walks in progress and MostAtOnce keeps the peak: two walks started
            /// before either is released give 2.
            /// </summary>
            public int Walking, MostAtOnce;

            /// <summary>
            /// Adds a pending completion and updates both counters under one lock, then waits until
            /// Release completes it. The cancellation token is not observed, so a cancelled walk
            /// still waits for Release.
            /// </summary>
            public async Task<IEnumerable<Amazon.CloudDrive.Services.FileSystem.WalkedFileSystemObject>> Walk(string path, string[] ignoredPaths = null, System.Threading.CancellationToken cancellationToken = default)
            {
                var held = new TaskCompletionSource<IEnumerable<Amazon.CloudDrive.Services.FileSystem.WalkedFileSystemObject>>();
                lock (_held) { _held.Add(held); MostAtOnce = Math.Max(MostAtOnce, ++Walking); }
                try { return await held.Task.ConfigureAwait(false); }
                finally { lock (_held) Walking--; }
            }

            /// <summary>
            /// Completes the oldest pending walk with an empty result and returns true. With none
            /// pending it returns false, which ends the draining loop in the test.
            /// </summary>
            public bool Release()
            {
                TaskCompletionSource<IEnumerable<Amazon.CloudDrive.Services.FileSystem.WalkedFileSystemObject>> held;
                lock (_held)
                {
                    if (_held.Count == 0) return false;
                    held = _held[0];
                    _held.RemoveAt(0);
                }
                held.SetResult(new Amazon.CloudDrive.Services.FileSystem.WalkedFileSystemObject[0]);
                return true;
            }

            /// <summary>
            /// Only Walk is supported; the streaming form throws NotSupportedException.
            /// </summary>
            public System.Collections.Concurrent.BlockingCollection<Amazon.CloudDrive.Services.FileSystem.WalkedFileSystemObject> WalkAsync(string path, string[] ignoredPaths = null, int? capacity = null, System.Threading.CancellationToken cancellationToken = default) => throw new NotSupportedException();
        }
        [Fact]
        public void RevealingABackupShowsItsFolderInTheFileBrowser()
        {
            var folder = TempFolder();

            // The overflow-menu metric is passed as the source of the action.
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.ShowFolderIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.ShowFolderIntent(folder, Amazon.CloudDrive.Diagnostics.BusinessMetrics.OverflowMenuClick));

            // The folder's path must appear as one whole line of this log.
            var log = TestEnvironment.FileBrowserLog;
            // File.Exists guards ReadAllLines, which would throw while the log is absent.
            WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Contains(folder), "the folder in the file browser");
        }
        /// <summary>A drive's volume mounted under /Volumes (here a folder bound there, which needs root) is
        /// posted by the workspace, diskutil tells it is external, and the scanner offers to back the new drive up.</summary>
        [MountFact]
        public void AMountedExternalDriveIsOfferedForBackup()
        {
            _f.StartBackupWorkers();
            // A unique name under /Volumes: t28- followed by the first 8 hex digits of a GUID.
            var volume = "/Volumes/t28-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(volume);
            Amazon.CloudDrive.Services.FileSystem.DriveDetails offered = null;
            // Keeps the drive details of the latest ShowAutoConnectWindowIntent; any other event
            // keeps the previous value through the ?? fallback. The subscription ends with the
            // using block.
            using (_f.C.Resolve<IEventService>().Subscribe(e => offered = (e as Amazon.CloudDrive.UI.Intents.ShowAutoConnectWindowIntent)?.DriveDetails ?? offered))
            {
                // Bind-mounts a fresh temp folder at the volume path; an exit code of 0 means the
                // mount succeeded.
                Assert.Equal(0, Run("mount", "--bind", TempFolder(), volume));
                try
                {
                    WaitFor(() => offered?.Volume == volume, "the offer to back up the drive");
                }
                finally
                {
                    // Unmounted and removed even when the wait fails, so no mount is left behind.
                    Run("umount", volume);
                    Directory.Delete(volume);
                }
            }

            // Set only by an intent whose volume matched, so offered is not null here.
            Assert.True(offered.IsExternal);
            // The label offered is the volume's last path segment, such as t28-1a2b3c4d for
            // /Volumes/t28-1a2b3c4d.
            Assert.Equal(Path.GetFileName(volume), offered.VolumeLabel);
        }

        /// <summary>A read-only drive's identifier, given when it is mounted, tags the backups on that drive and not
        /// those on another drive whose name begins with its name.</summary>
        [Fact]
        public void ADrivesIdentifierTagsOnlyTheBackupsOnThatDrive()
        {
            var volumes = TempFolder();
            // Two schedules on sibling folders Cam and Cam2. The string ".../Cam" is a prefix of
            // ".../Cam2/photos", which is the case this test guards.
            var onCam = SavedSchedule(Directory.CreateDirectory(Path.Combine(volumes, "Cam", "dcim")).FullName);
            var onCam2 = SavedSchedule(Directory.CreateDirectory(Path.Combine(volumes, "Cam2", "photos")).FullName);
            var id = "CAM-" + Guid.NewGuid().ToString("N");

            // Gives the identifier to the drive mounted at the Cam path.
            _f.C.Resolve<ISchedulesManager>().AddExternalDriveIdentifier(id, Path.Combine(volumes, "Cam"));

            // The saved record object itself is checked, so the manager must update the record it
            // was given.
            Assert.Equal(id, onCam.DriveIdentifier);
            Assert.NotEqual(id, onCam2.DriveIdentifier);
            // Cam2 is checked in the schedules database as well as in memory.
            Assert.NotEqual(id, _f.C.Resolve<ISchedulesDatabase>().GetAllSchedules().Single(s => s.ScheduleId == onCam2.ScheduleId).DriveIdentifier);
        }

        /// <summary>An unmounted drive's backups are marked as missing their drive and paused, and not those of a drive
        /// whose path begins the same.</summary>
        [Fact]
        public void AnUnmountedDrivePausesOnlyTheBackupsOnThatDrive()
        {
            _f.StartBackupWorkers();
            var volumes = TempFolder();
            var onCam = SavedSchedule(Directory.CreateDirectory(Path.Combine(volumes, "Cam", "dcim")).FullName);
            var onCam2 = SavedSchedule(Directory.CreateDirectory(Path.Combine(volumes, "Cam2", "photos")).FullName);
            var schedules = _f.C.Resolve<ISchedulesDatabase>();

            // Posts the workspace's unmount notification for the Cam path, as the system does when
            // the drive goes away.
            AppKit.NSWorkspace.Post(AppKit.NSWorkspace.DidUnmountNotification, Path.Combine(volumes, "Cam"));

            // Waits until the Cam backup reads as paused.
            WaitFor(() => schedules.GetAllSchedules().Single(s => s.ScheduleId == onCam.ScheduleId).IsPaused, "the unmounted drive's backup paused");
            var other = schedules.GetAllSchedules().Single(s => s.ScheduleId == onCam2.ScheduleId);
            // Cam2 stays running and unmarked, although its path begins with the Cam path.
            Assert.False(other.IsPaused);
            Assert.NotEqual(ScheduleError.ExternalDriveMissing, other.ErrorCode);
        }

        /// <summary>Two drives offered at once are offered one after the other: closing the first offer shows the second.</summary>
        [Fact]
        public void TwoDrivesOfferedAtOnceAreOfferedOneAfterTheOther()
        {
            var queue = _f.C.Resolve<Amazon.CloudDrive.UI.IWindowQueue<Amazon.CloudDrive.Services.FileSystem.DriveDetails>>();
            var window = _f.C.Resolve<Amazon.CloudDrive.UI.AutoConnectWindow.IAutoConnectWindowService>();
            var first = new Amazon.CloudDrive.Services.FileSystem.DriveDetails { Volume = "/Volumes/First", VolumeLabel = "First", IsExternal = true };
            var second = new Amazon.CloudDrive.Services.FileSystem.DriveDetails { Volume = "/Volumes/Second", VolumeLabel = "Second", IsExternal = true };
            // ShowNext returns a task, kept as shown; the last wait expects it to complete only
            // after both offers are closed.
            var shown = queue.ShowNext(first);
            // A second call while the first offer is open must queue, not replace it.
            queue.ShowNext(second);
            // Current tells which drive the open window is offering.
            WaitFor(() => window.IsOpen && queue.Current == first, "the first drive's offer");
            window.Close();
            WaitFor(() => window.IsOpen && queue.Current == second, "the second drive's offer");
            window.Close();
            WaitFor(() => shown.IsCompleted, "the queue to end");
        }

        /// <summary>
        /// Starts a process with its arguments passed as a list, waits for it to end and returns
        /// its exit code.
        /// </summary>
        static int Run(string command, params string[] args)
        {
            using var p = System.Diagnostics.Process.Start(command, args);
            p.WaitForExit();
            return p.ExitCode;
        }

        /// <summary>
        /// Saves an Everything schedule for the folder, backed up to the root, and returns the
        /// record with its schedule id.
        /// </summary>
        ScheduleRecord SavedSchedule(string folder)
        {
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Everything };
            Assert.True(_f.C.Resolve<ISchedulesManager>().SaveScheduleRecord(record, ScheduleError.None));
            return record;
        }

        /// <summary>
        /// Builds a backup-list item for a record's folder and fills it from the record.
        /// </summary>
        static Amazon.CloudDrive.UI.DriveWindow.DesktopBackup.ScheduledBackupItem Item(ScheduleRecord record)
        {
            var item = new Amazon.CloudDrive.UI.DriveWindow.DesktopBackup.ScheduledBackupItem(record.LocalPath);
            item.FromScheduleRecord(record);
            return item;
        }

        [Fact]
        public void PausingOneBackupLeavesTheOthersAndResumingItUploadsItsNewFile()
        {
            _f.StartBackupWorkers();
            var schedules = _f.C.Resolve<ISchedulesManager>();
            var paused = SavedSchedule(TempFolder());
            var other = SavedSchedule(TempFolder());
            // The Backup tab's rows, as the drive window shows them: a running backup offers Pause and Scan now.
            using var rows = _f.C.Resolve<Amazon.CloudDrive.UI.DriveWindow.DesktopBackup.BackupItemsViewModel>();
            // ToArray copies the rows before the lookup, so the search runs on a snapshot. It
            // returns null while a record's row is not yet listed.
            Amazon.CloudDrive.UI.DriveWindow.DesktopBackup.ScheduledBackupItem Row(ScheduleRecord r) => rows.ScheduledBackupItems.ToArray().SingleOrDefault(i => i.ScheduleId == r.ScheduleId);
            // The ?. keeps the check false until the row exists; then both Pause and Scan now must
            // be offered.
            WaitFor(() => Row(paused)?.StatusViewModel.PauseButtonVisible == true && Row(paused).StatusViewModel.ScanAndUploadNowItemEnabled, "the running row's Pause and Scan now");

            // Pauses through the row itself, as the drive window's menu does.
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.PauseBackupItemIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.PauseBackupItemIntent(Row(paused))).Wait();
            Assert.True(schedules.GetScheduleRecordById(paused.ScheduleId).IsPaused);
            Assert.False(schedules.GetScheduleRecordById(other.ScheduleId).IsPaused);
            // The row's Pause button hides once the backup reads as paused.
            WaitFor(() => !Row(paused).StatusViewModel.PauseButtonVisible, "Resume in place of Pause");
            // The other row still offers Pause.
            Assert.True(Row(other).StatusViewModel.PauseButtonVisible);

            // Written while the schedule is paused, so only the resume can bring it up.
            File.WriteAllText(Path.Combine(paused.LocalPath, "resumed.txt"), "after resume " + Guid.NewGuid());
            // Resume is sent with a fresh item built from the record, not the row.
            _f.Handler<Amazon.CloudDrive.UI.IntentHandlers.ResumeBackupItemIntentHandler>().OnNext(new Amazon.CloudDrive.UI.Intents.ResumeBackupItemIntent(Item(paused)));
            Assert.False(schedules.GetScheduleRecordById(paused.ScheduleId).IsPaused);
            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: paused.ScheduleId, transferStatus: TransferStatus.Completed).Any(u => u.Path.EndsWith("resumed.txt")), "the upload after resume");
        }

        /// <summary>A backup's details (its row clicked, or View details) list the files it backed up.</summary>
        [Fact]
        public void ABackupsDetailsListTheFilesItBackedUp()
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "kept.txt"), "details " + Guid.NewGuid());
            var record = SavedSchedule(folder);
            _f.C.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));
            var backedUp = _f.C.Resolve<IAutoSaveDatabase>();
            // The auto-save database keeps backed-up files with paths relative to the schedule
            // folder.
            WaitFor(() => backedUp.GetRecordsForScheduleId(record.ScheduleId).Any(r => r.RelativePath == "kept.txt"), "the backed-up file");
            using var details = _f.C.Resolve<Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews.ScheduledBackupItemsViewModel>();

            details.LoadSchedule(Item(record));

            // DisplayNodes may be null until loading ends; ?. with == true keeps the check false
            // until then.
            WaitFor(() => details.DisplayNodes?.Any(n => n.FriendlyName == "kept.txt") == true, "the file in the details");
        }

        /// <summary>An error window's row reused for an error that has no fix offers Retry, not the fix of the error it showed before.</summary>
        [Fact]
        public void AnErrorRowReusedForAnErrorWithNoFixOffersRetry()
        {
            // The view model is registered in a child scope, so it resolves with the app's
            // dependencies plus a schedule id given as a named parameter.
            using var scope = _f.C.BeginLifetimeScope(b => b.RegisterType<Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab.ErrorWindowViewModel>());
            var viewModel = scope.Resolve<Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab.ErrorWindowViewModel>(new NamedParameter("scheduleId", Guid.NewGuid().ToString("N")));
            var table = new Amazon.CloudDrive.UI.ErrorWindow.BackupsErrorTableView<Amazon.CloudDrive.UI.IDisplayItem>(viewModel);
            // Builds an errored upload row with id 1 and the given error; the same id both times
            // means the second load shows the same row with a new error.
            Amazon.CloudDrive.UI.IDisplayItem Failed(TransferError error) =>
                new Amazon.CloudDrive.UI.UploadItem(new UploadRecord { Id = 1, Path = Path.Combine(TempFolder(), "failed.jpg"), Status = TransferStatus.Errored, ErrorCode = error });
            // Reads the call-to-action text of the one error cell among the table's views; Single
            // fails if there are more or fewer.
            string Cta() => UiTests.Views(table).OfType<Amazon.CloudDrive.UI.Controls.TableControls.StatusTable.ErrorWindowIconLabelTableCell>().Single().CtaButtonText;
            var items = new Amazon.CloudDrive.UI.RangeObservableCollection<Amazon.CloudDrive.UI.IDisplayItem> { Failed(TransferError.CloudDriveOverQuota) };
            table.LoadTable(items);
            // An over-quota error offers its own fix.
            Assert.Equal(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_errorwindow_overquotaerrorcta, Cta());

            // Replaces the item in place and reloads, so the same row now shows a network error.
            items[0] = Failed(TransferError.NetworkError);
            table.LoadTable(items);

            // The old over-quota fix must not remain on the reused cell.
            Assert.Equal(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_retry, Cta());
        }

        /// <summary>A file edited in a backed-up folder is uploaded again, and the server then holds its new bytes.</summary>
        [Fact]
        public void AnEditedFileInABackedUpFolderReachesTheServerWithItsNewBytes()
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            var file = Path.Combine(folder, "edited-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "first version");
            var record = SavedSchedule(folder);
            _f.C.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));
            // The cloud's MD5 of the only node with that name, or null before any upload; the GUID
            // in the name keeps the query to this file.
            string CloudMd5() => _f.Drive.ListNodes("name:" + Path.GetFileName(file)).Result.Data.Data.SingleOrDefault()?.ContentProperties.MD5;
            WaitFor(() => CloudMd5() != null, "the first upload");

            // Changes the bytes after the first upload has reached the server.
            File.AppendAllText(file, ", then edited");

            // The expected MD5 of the edited bytes, as lowercase hex to match the form declared at
            // upload.
            var md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
            // Allows 60 seconds instead of the default 20 for the second upload to arrive.
            WaitFor(() => CloudMd5() == md5, "the edited bytes at the server", 60);
        }

        /// <summary>An upload's stream takes an asynchronous write begun with no callback and no state, as any stream does.</summary>
        [Fact]
        public void TheUploadStreamTakesAWriteBegunWithNoCallbackOrState()
        {
            var inner = new MemoryStream();
            using (var stream = new Amazon.CloudDrive.Helpers.CancellableStream(inner, System.Threading.CancellationToken.None, leaveOpen: true))
            {
                // The null callback and null state are the case under test; EndWrite completes the
                // write begun by BeginWrite.
                stream.EndWrite(stream.BeginWrite(new byte[] { 1, 2, 3 }, 0, 3, null, null));
                // Set back to 0 so the read starts at the written bytes.
                stream.Position = 0;
                var read = new byte[3];
                // EndRead returns the number of bytes read; all 3 must come back, in order.
                Assert.Equal(3, stream.EndRead(stream.BeginRead(read, 0, 3, null, null)));
                Assert.Equal(new byte[] { 1, 2, 3 }, read);
            }
        }

        /// <summary>A backed-up folder renamed in the cloud gives its own records as changed in the cloud, and not those of
        /// a sibling folder whose name begins with its name.</summary>
        [Fact]
        public void AFolderRenamedInTheCloudGivesItsRecordsAndNotThoseOfASiblingWhoseNameBeginsTheSame()
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            // Trip holds a.txt and Trip2 holds b.txt; "Trip" is a prefix of "Trip2", which is the
            // case this test guards.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Trip")).FullName, "a.txt"), "a " + Guid.NewGuid());
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Trip2")).FullName, "b.txt"), "b " + Guid.NewGuid());
            var record = SavedSchedule(folder);
            _f.C.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));
            var backedUp = _f.C.Resolve<IAutoSaveDatabase>();
            // Waits until five of the schedule's records have both a node id and a nonzero
            // version.
            WaitFor(() => backedUp.GetRecordsForScheduleId(record.ScheduleId).Count(r => r.NodeId != null && r.Version != 0) == 5, "the backed-up folders and files");
            // The Trip folder's record gives the cloud node to rename.
            var trip = backedUp.GetRecordsForScheduleId(record.ScheduleId).Single(r => r.RelativePath == "Trip");
            var renamed = _f.Drive.PatchNode(trip.NodeId, new RenameFileNodeChanges { name = "Trip renamed" }).Result.Data;
            Assert.True(_f.C.Resolve<ICloudDriveDatabase>().SaveNode(renamed)); // as the cloud's changes bring it

            // Reads which of the schedule's records the cloud has changed.
            var changed = _f.C.Resolve<IAutoSaveCloudChanges>().GetCloudChanges(record.ScheduleId);

            // Only Trip and Trip/a.txt are expected; Trip2 and Trip2/b.txt would also match a bare
            // prefix test on "Trip". Ordinal order puts "Trip" before "Trip/a.txt".
            Assert.Equal(new[] { "Trip", "Trip/a.txt" }, changed.Select(r => r.RelativePath).OrderBy(p => p, StringComparer.Ordinal));
        }

        /// <summary>A photo uploaded to the drive is among the Home tab's recent uploads, and the tab shows it.</summary>
        [Fact]
        public void AnUploadedPhotoShowsAmongTheHomeTabsRecentUploads()
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes("jpeg " + Guid.NewGuid());
            // Uploaded straight to the root with its MD5 declared, outside any backup.
            var photo = _f.Drive.CreateFile<UploadResponseNode>(new CloudDriveFileMetadata { Name = "recent-" + Guid.NewGuid().ToString("N") + ".jpg", Parents = new() { _f.Root }, Md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(bytes)).ToLowerInvariant() }, new MemoryStream(bytes)).Result.Data;
            var recent = _f.C.Resolve<Amazon.CloudDrive.UI.DriveWindow.HomeTab.RecentUploadsViewModel>();

            // Refresh is waited for, so RecentUploads is filled before the checks.
            recent.Refresh().Wait();

            // The new photo's node must be among the recent uploads.
            Assert.Contains(recent.RecentUploads, u => u.NodeId == photo.NodeId);
            using var tab = new Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.RecentUploadsViewController(recent);
            new AppKit.NSView(new CoreGraphics.CGRect(0, 0, 800, 600)).AddSubview(tab.View); // the room the drive window gives it
            // The tab's view must hold exactly one RecentPhotosView.
            var photos = tab.View.Subviews.OfType<Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.RecentPhotosView>().Single();
            // Section 0 shows one item for each recent upload.
            Assert.Equal(recent.RecentUploads.Count, (int)photos.GetNumberOfItems(0));
            Assert.NotNull(photos.GetItem(Foundation.NSIndexPath.FromItemSection(0, 0))); // the newest, this photo, shows
        }

        /// <summary>The Home tab's cold-boot progress watches the cloud's changes once however often the app status changes while
        /// cold booting, and stops watching them when cold booting ends.</summary>
        [Fact]
        public void ColdBootProgressWatchesTheChangesOnceAndStopsWhenColdBootingEnds()
        {
            // One object acts as both the app status and the changes service, and it starts out
            // cold booting.
            var changes = new ColdBootingStatus(true);
            // The same instance is passed twice, so any subscription to its changes is counted in
            // the Watching field the test reads.
            using var status = new ColdBootStatus(changes, _f.Drive, _f.C.Resolve<ICloudDriveDatabase>(), changes, _f.C.Resolve<ISchedulers>());
            status.StartObservingColdBoot();

            // Two cold-booting updates must not add a second subscription to the changes.
            changes.Statuses.OnNext(changes);
            changes.Statuses.OnNext(changes);
            // A status that is no longer cold booting ends the watching.
            changes.Statuses.OnNext(new ColdBootingStatus(false));

            // Passes only when the state is Complete and every subscription to NodesChanged has
            // been disposed, within at most 5 seconds.
            WaitFor(() => status.ColdBootState == ColdBootState.Complete && changes.Watching == 0, "the changes no longer watched", seconds: 5);
        }

        // An app status, cold booting or not, that is also the changes service and counts who watches its changed nodes.
        sealed class ColdBootingStatus : IAppStatus, ICloudDriveChangesService
        {
            /// <summary>
            /// Pushing a status here raises Changed.
            /// </summary>
            public readonly System.Reactive.Subjects.Subject<IAppStatus> Statuses = new();
            /// <summary>
            /// Count of live subscriptions to NodesChanged.
            /// </summary>
            public int Watching;

            public ColdBootingStatus(bool coldBooting) => IsColdBooting = coldBooting;

            public bool IsColdBooting { get; }
            public IObservable<IAppStatus> Changed => Statuses;
            /// <summary>
            /// Each subscription increments Watching and its disposal decrements it; no list of
            /// changes is ever sent.
            /// </summary>
            public IObservable<List<Newtonsoft.Json.Linq.JObject>> NodesChanged => System.Reactive.Linq.Observable.Create<List<Newtonsoft.Json.Linq.JObject>>(_ =>
            {
                System.Threading.Interlocked.Increment(ref Watching);
                return () => System.Threading.Interlocked.Decrement(ref Watching);
            });
            /// <summary>
            /// The remaining members either return fixed values or throw NotSupportedException, so
            /// a call to a throwing one fails the test.
            /// </summary>
            public void UpdateStatus() => throw new NotSupportedException();
            public int TotalErroredCount => 0;
            public bool IsCustomerOverQuota => false;
            public bool IsNetworkAvailable => true;
            public bool IsServiceAvailable => true;
            public bool IsCustomerSignedIn => true;
            public bool IsSyncing => false;
            public bool IsTransferring => false;
            public bool IsSyncEnabled => false;
            public bool HasUnreadNotifications => false;
            public Amazon.CloudDrive.Infrastructure.State.Workers.IWorkersStateMachine WorkersStateMachine => throw new NotSupportedException();
            public Task<bool> GetLatestChanges() => throw new NotSupportedException();
            public bool IsGettingChanges => false;
            public bool PushEnabled { get; set; }
            public IObservable<bool> Completed => throw new NotSupportedException();
            public IObservable<long> ChangesFound => throw new NotSupportedException();
            public IObservable<bool> GetChangesStuck => throw new NotSupportedException();
            public void ForceColdBoot() => throw new NotSupportedException();
        }

        [Fact]
        public void APhotosOnlyScheduleQueuesItsPhotosAndNotItsOtherFiles()
        {
            _f.StartBackupWorkers();
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "beach.jpg"), "jpeg " + Guid.NewGuid());
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "text " + Guid.NewGuid());
            // Photos only: the schedule should take beach.jpg and leave notes.txt.
            var record = new ScheduleRecord { LocalPath = folder, DestinationNodeId = _f.Root, ContentFilter = ContentFilter.Photos };
            Assert.True(_f.C.Resolve<ISchedulesManager>().SaveScheduleRecord(record, ScheduleError.None));

            _f.C.Resolve<IBackupScannerService>().RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan));

            var uploads = _f.C.Resolve<IManualUploadDatabase>();
            // Waits until the photo is queued for this schedule.
            WaitFor(() => uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId).Any(u => u.Path.EndsWith("beach.jpg")), "the photo");
            // Checked right after the photo is queued: notes.txt has no row for this schedule at
            // that point.
            Assert.DoesNotContain(uploads.GetAll(filterScheduleId: true, scheduleId: record.ScheduleId), u => u.Path.EndsWith("notes.txt"));
        }
    }
}
