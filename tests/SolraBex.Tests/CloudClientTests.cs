/*
 * Integration tests that build the app's dependency container through its own bootstrap, with a
 * settings file that points every service URL at a local test server. They then drive sign-in,
 * account refresh, workers, restarts and file transfers through that container. One fixture is
 * shared by every test in the class, so the container, the refresh-token file and the server's
 * state carry over between tests. The SignedIn and Registered helpers sign in or register only
 * when that state is missing, so the tests do not depend on run order. Several tests build their
 * own worker, auth service or state machine with a RestartRecorder, so restart requests are
 * recorded in Args and can be checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Events;
using System.Reactive.Threading.Tasks;
using Amazon.CloudDrive.StartupTasks;
using Autofac;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>The app's container (App's own bootstrap) with every host pointing at one stand-in server.</summary>
    public sealed class CloudClientFixture : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body runs, so Server.Url can already be written into
        /// the settings file.
        /// </summary>
        public readonly StandInServer Server = new StandInServer();

        public CloudClientFixture()
        {
            // The settings file must exist before bootstrapping so the container reads these URLs.
            // The near-quota test relies on NearQuotaValueInPercent 0 to see a NearQuotaEvent.
            // ParallelDownloadMinPartSizeInBytes 1000 makes the 4500-byte restore test download in
            // parts.
            Directory.CreateDirectory(Constants.LocalStoragePath);
            File.WriteAllText(Path.Combine(Constants.LocalStoragePath, "app-settings.json"), $"{{\"CloudDriveDiscoveryUrl\":\"{Server.Url}\","
                + $"\"SignInPageUrlFormat\":\"{Server.Url}/ap/signin?\",\"TokenServiceUrl\":\"{Server.Url}\",\"DownloadsUrl\":\"{Server.Url}\",\"NearQuotaValueInPercent\":0,\"ParallelDownloadMinPartSizeInBytes\":1000}}");
            // Removing a leftover refresh token makes the first test that needs one go through the
            // full sign-in. File.Delete does not throw when the file is absent, and the directory
            // was created above.
            File.Delete(Path.Combine(Constants.LocalStoragePath, "refresh-token"));
            // App keeps its container in the private static field _container. The field is looked
            // up here and its value is read only after BootstrapDependencyInjection has filled it.
            // If the field is renamed, field is null and the cast line throws.
            var field = typeof(App).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static);
            App.BootstrapDependencyInjection();
            C = (IContainer)field.GetValue(null);
            App.BootstrapDirectories();
            App.BootstrapMetricsService();
        }

        /// <summary>
        /// The container shared by every test in the class.
        /// </summary>
        public IContainer C { get; }

        /// <summary>
        /// Only the server is disposed; the container is left as it is.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Through IClassFixture, xUnit creates one CloudClientFixture for all tests in this class, so
    /// they share its container and files.
    /// </summary>
    public class CloudClientTests : IClassFixture<CloudClientFixture>
    {
        readonly CloudClientFixture _f;

        public CloudClientTests(CloudClientFixture f) => _f = f;

        // The app's sign-in step: its login window loads the sign-in page, which redirects with a code.
        static async Task SignIn(IContainer c)
        {
            // Empty arguments give a default startup context. The flag asserted below shows the
            // login window was actually shown, not skipped because of a stored token. WaitAsync
            // fails with a TimeoutException after 20 seconds.
            var startup = StartupContext.Parse(Array.Empty<string>());
            await c.Resolve<LoginTask>().Run(startup).WaitAsync(TimeSpan.FromSeconds(20));
            Assert.True(startup.CustomerWasShownLoginWindow);
        }

        /// <summary>
        /// The file whose presence these tests treat as "signed in".
        /// </summary>
        string TokenFile => Path.Combine(Constants.LocalStoragePath, "refresh-token");

        async Task SignedIn()
        {
            // Reuses a sign-in left by an earlier test; only a missing token file triggers a new
            // one.
            if (!File.Exists(TokenFile))
            {
                await SignIn(_f.C);
            }
        }

        static void Until(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about 5 seconds. The condition is then checked once
            // more inside the assertion, so a late success passes and a timeout fails instead of
            // returning silently.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        [Fact]
        public async Task LoadsTheProfileDiscoversTheEndpointsAndRegistersTheDevice()
        {
            await SignedIn();
            var c = _f.C;
            var startup = StartupContext.Parse(Array.Empty<string>());
            // The three startup tasks run in this order on one startup context: customer
            // registrations, endpoint reachability, then device registration. The asserts expect a
            // DeviceSourceId and a per-customer settings file named after CustomerId.
            await c.Resolve<CustomerAutofacRegistrationTask>().Run(startup);
            await c.Resolve<CustomerEndpointsReachabilityTestTask>().Run(startup);
            await c.Resolve<CustomerDeviceRegistrationTask>().Run(startup);
            Assert.False(string.IsNullOrEmpty(c.Resolve<Mutable<ICustomerSettings>>().Invoke().DeviceSourceId));
            Assert.True(File.Exists(Path.Combine(Constants.LocalStoragePath, c.Resolve<ICustomerInfo>().CustomerId + "-settings.json")));
        }

        async Task Registered()
        {
            await SignedIn();
            // ResolveOptional returns null while ICustomerSettings is not registered, meaning the
            // registration task has not run yet in this container.
            if (_f.C.ResolveOptional<ICustomerSettings>() == null)
            {
                await _f.C.Resolve<CustomerAutofacRegistrationTask>().Run(StartupContext.Parse(Array.Empty<string>()));
            }
        }

        [Fact]
        public async Task RefreshingTheAccountReadsTheQuotaAndWarnsNearIt()
        {
            await Registered();
            var c = _f.C;
            // FirstAsync().ToTask() subscribes now, before the worker runs, so a NearQuotaEvent
            // raised during UpdateAccountInfo is not missed.
            var near = c.Resolve<IObservable<ICloudDriveEvent>>().OfType<NearQuotaEvent>().FirstAsync().ToTask();
            var worker = c.Resolve<CloudDriveAccountRefreshWorker>();
            Exception fault = null;
            // Captures any exception the worker reports, so a false result fails with that
            // exception's text as the message.
            worker.UnhandledException = e => fault = e;
            Assert.True(await worker.UpdateAccountInfo(), fault?.ToString());
            // 5L << 30 is 5 × 1,073,741,824 = 5,368,709,120 bytes.
            Assert.Equal(5L << 30, c.Resolve<IAccountInfo>().Quota);
            await near.WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task YourPlanOpensTheManageStoragePageWhileTheUpsellWindowIsOff()
        {
            await Registered();
            var c = _f.C;
            // Builds the intent handler directly from its three resolved dependencies and sends it
            // one ShowYourPlanIntent.
            new Amazon.CloudDrive.UI.IntentHandlers.ShowYourPlanIntentHandler(c.Resolve<Amazon.CloudDrive.UI.Commands.LaunchCloudDriveLinkCommand>(),
                c.Resolve<Amazon.CloudDrive.UI.UpsellWindow.IUpsellWindowService>(), c.Resolve<Amazon.CloudDrive.Services.Upsell.IUpsellAvailabilityService>())
                .OnNext(new Amazon.CloudDrive.UI.DriveWindow.HomeTab.ShowYourPlanIntent());
            // Passes once any URL recorded in Opened ends with /photos/storage or carries it
            // before a query string.
            Until(() => AppKit.NSWorkspace.SharedWorkspace.Opened.Any(u => u.EndsWith("/photos/storage") || u.Contains("/photos/storage?")));
        }

        // This Day asks for each page of the day's collections with the token of the page before; a failed page ends the list.
        [Fact]
        public async Task ThisDayAsksForEachPageWithTheTokenOfThePageBefore()
        {
            await Registered();
            var photos = new PagedThisDay();
            // The override of IPhotosService lives only in this scope, and the scope is disposed
            // when the method ends, so other tests keep the container's own service.
            using var scope = _f.C.BeginLifetimeScope(b =>
            {
                b.RegisterInstance<IPhotosService>(photos);
                b.RegisterType<Amazon.CloudDrive.Services.Photos.DelighterWorker>().ExternallyOwned(); // its Dispose would dispose the shared notification center
            });

            // The 30-second limit turns a paging loop that never ends into a timeout.
            await scope.Resolve<Amazon.CloudDrive.Services.Photos.DelighterWorker>().GetThisDayNotification().WaitAsync(TimeSpan.FromSeconds(30));

            // Trace: the first ask has no token; response 1 carries NextToken "page2", response 2
            // carries "page3", and response 3 is a 500, which ends the list.
            Assert.Equal(new[] { null, "page2", "page3" }, photos.Tokens);
        }

        // Two pages of one collection each, then a failed third page; more asks than that mean a page was asked for again.
        sealed class PagedThisDay : IPhotosService
        {
            /// <summary>
            /// Every nextToken received, in call order.
            /// </summary>
            public readonly System.Collections.Generic.List<string> Tokens = new();

            public Task<AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.ListPhotoCollectionResponse>> GetThisDayCollection(string nextToken = null)
            {
                Tokens.Add(nextToken);
                // A fourth ask fails here, because only three pages exist.
                Assert.True(Tokens.Count <= 3, "a page was asked for again: " + string.Join(", ", Tokens));
                // Values come from the call count: on call 1 the count is 1, giving CoverPhoto
                // "cover1" and NextToken "page2"; call 2 gives "page3".
                var page = new Amazon.CloudDrive.Services.Photos.Model.ListPhotoCollectionResponse
                {
                    Collections = new() { new() { CoverPhoto = "cover" + Tokens.Count, OwnerId = "owner", Year = 2020 - Tokens.Count } },
                    NextToken = "page" + (Tokens.Count + 1),
                };
                // Calls 1 and 2 return OK with their page. Call 3 returns InternalServerError with
                // no data.
                return Task.FromResult(new AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.ListPhotoCollectionResponse>
                {
                    StatusCode = Tokens.Count < 3 ? System.Net.HttpStatusCode.OK : System.Net.HttpStatusCode.InternalServerError,
                    Data = Tokens.Count < 3 ? page : null,
                });
            }

            /// <summary>
            /// Content for every collection comes back as NotFound, so only the collection paging
            /// is exercised. Any other member throws NotSupportedException if it is called.
            /// </summary>
            public Task<AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.ThisDayContentResponse>> GetThisDayContent(string ownerId, int month, int day, int year, int offset, int limit) =>
                Task.FromResult(new AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.ThisDayContentResponse> { StatusCode = System.Net.HttpStatusCode.NotFound });
            public Task<AmazonHttpResponse<Deployment>> GetUpdate(string dsn, string deviceTypeId, string customerRegion, OSType osType, Version osVersion, Version appVersion) => throw new NotSupportedException();
            public Task<AmazonHttpResponse<Amazon.CloudDrive.Services.PushNotifications.Model.RegisterResponse>> RegisterPushNotifications(Amazon.CloudDrive.Services.PushNotifications.Model.RegisterRequest registerRequest) => throw new NotSupportedException();
            public Task<AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.GetStoriesResponse>> GetStories() => throw new NotSupportedException();
            public Task<AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.AccountFeaturesResponse>> GetAccountFeatures() => throw new NotSupportedException();
            public Task<AmazonHttpResponse<Amazon.CloudDrive.Services.Photos.Model.CollageNarrativeResponse>> CreateCollageNarrative(params string[] nodeIds) => throw new NotSupportedException();
        }

        [Fact]
        public async Task TheTokenWorkerRenewsAnExpiredTokenAndRestartsWhenTheRefreshTokenIsDeleted()
        {
            await SignedIn();
            var c = _f.C;
            var restarts = new RestartRecorder();
            // The worker is built by hand so its restart requests go to the recorder instead of
            // the app's restart.
            var worker = new AccessTokenWorker(c.Resolve<IAuthService>(), c.Resolve<IAppSettings>(), c.Resolve<Serilog.ILogger>(), restarts,
                c.Resolve<Amazon.CloudDrive.IAppInfo>(), c.Resolve<TickTockTimer>());
            var tokens = c.Resolve<ITokenProvider>();
            // An access token that expired a second ago makes Start renew it.
            tokens.SetAccessToken(new AmazonAccessToken("at.expired", DateTimeOffset.Now.AddSeconds(-1)));
            await worker.Start();
            try
            {
                // A token that is no longer expired shows Start renewed it with the stored refresh
                // token.
                Assert.False(tokens.GetAccessToken().IsExpired);
                // With the refresh token file gone, the worker is expected to ask for exactly one
                // restart within Until's roughly 5 seconds.
                File.Delete(TokenFile);
                Until(() => restarts.Args.Count == 1);
            }
            finally
            {
                // Stopping in finally keeps the worker's timer from running into later tests, even
                // when an assert fails.
                await worker.Stop();
            }
        }

        [Fact]
        public async Task AStoredRefreshTokenSignsInSilentlyAndARefusedOneIsDeletedWithARestart()
        {
            await SignedIn();
            var c = _f.C;
            var restarts = new RestartRecorder();
            // Each call builds a fresh AuthService over a new EncryptedFileTokenProvider that
            // reads the token file. NoWindow makes any attempt to show the sign-in page throw, so
            // success means a silent sign-in.
            AuthService Fresh()
            {
                var tokens = new EncryptedFileTokenProvider(c.Resolve<Amazon.CloudDrive.IAppInfo>(), c.Resolve<Amazon.Auth.Map.ILogger>());
                return new AuthService(tokens, c.Resolve<Amazon.Auth.Map.Services.Panda.IPandaSettings>(), c.Resolve<IClientIdProvider>(), new NoWindow(),
                    new AppRestartInvalidRefreshTokenHandler(tokens, restarts, c.Resolve<IAppStartup>()), c.Resolve<INetworkDetector>(), c.Resolve<Amazon.Auth.Map.ILogger>());
            }

            // Only the stored refresh token is available, so a value here means it was exchanged
            // without the sign-in page.
            var token = await Fresh().GetAccessTokenAsync();
            Assert.True(token.HasValue);
            // An expired access token is renewed before the call goes out.
            c.Resolve<ITokenProvider>().SetAccessToken(new AmazonAccessToken("at.expired", DateTimeOffset.Now.AddSeconds(-1)));
            Assert.True((await c.Resolve<ICloudDriveService>().GetQuota()).IsSuccessStatusCode);

            // Overwrites the stored refresh token with one the server is expected to refuse.
            new EncryptedFileTokenProvider(c.Resolve<Amazon.CloudDrive.IAppInfo>(), c.Resolve<Amazon.Auth.Map.ILogger>()).SetRefreshToken(new AmazonRefreshToken("rt.unknown"));
            // After the refused renewal, the handler must delete the token file and request
            // exactly one restart.
            await Fresh().RenewAccessTokenAsync();
            Assert.False(File.Exists(TokenFile));
            Assert.Single(restarts.Args);
        }

        // Credentials' expiry comes as Unix epoch seconds; it is read also where no current value is passed in (a value on its own).
        [Fact]
        public void AnEpochExpiryIsReadWhereNoCurrentValueIsPassedIn()
        {
            // A bare number is deserialized with no existing value. 1.5 gives one second and 500
            // ms after the Unix epoch, so the fractional part is kept as milliseconds.
            var converter = new UnixDateTimeConverter();
            Assert.Equal(new DateTimeOffset(1970, 1, 1, 0, 0, 1, 500, TimeSpan.Zero), Newtonsoft.Json.JsonConvert.DeserializeObject<DateTimeOffset>("1.5", converter));
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000), Newtonsoft.Json.JsonConvert.DeserializeObject<DateTimeOffset>("1700000000", converter));
        }

        // Restore: a file of several parts (ParallelDownloadMinPartSizeInBytes 1000) is put back whole, leaving no part files behind.
        [Fact]
        public async Task ARestoredFileDownloadedInSeveralPartsKeepsItsBytes()
        {
            await Registered();
            var drive = _f.C.Resolve<ICloudDriveService>();
            var root = (await drive.ListNodes("isRoot:true")).Data.Data.Single();
            // 4500 bytes of a repeating pattern; for example, i = 40 gives 280 % 251 = 29.
            var bytes = Enumerable.Range(0, 4500).Select(i => (byte)(i * 7 % 251)).ToArray();
            // The lowercase hex MD5 goes with both the upload and the download record, so the
            // downloaded file can be checked against it.
            var md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes));
            // A Guid in the name keeps repeated runs from colliding in the shared root folder.
            var file = await drive.CreateFile<UploadResponseNode>(new CloudDriveFileMetadata { Name = "parts-" + Guid.NewGuid() + ".bin", Parents = new() { root.NodeId }, Md5 = md5 }, new MemoryStream(bytes));
            var path = Path.Combine(TestEnvironment.Home, "restored-" + Guid.NewGuid(), "parts.bin");
            var temp = Directory.CreateDirectory(Path.Combine(TestEnvironment.Home, "temp-" + Guid.NewGuid())).FullName;
            // On Unix, .NET takes its temporary path from TMPDIR. Pointing TMPDIR at a new
            // directory lets the test see any part files left behind.
            var tmpdir = System.Environment.GetEnvironmentVariable("TMPDIR");
            System.Environment.SetEnvironmentVariable("TMPDIR", temp);

            Amazon.CloudDrive.Database.TransferStatus status;
            try
            {
                status = await _f.C.Resolve<Amazon.CloudDrive.Services.ManualDownload.ManualDownloadCommand>().Execute(new Amazon.CloudDrive.Database.ManualDownload.DownloadRecord
                    { NodeId = file.Data.NodeId, NodeKind = "FILE", Path = path, Size = bytes.Length, Md5 = md5 });
            }
            finally
            {
                // Restores the earlier value even when the download throws; a null value removes
                // the variable.
                System.Environment.SetEnvironmentVariable("TMPDIR", tmpdir);
            }

            Assert.Equal(Amazon.CloudDrive.Database.TransferStatus.Completed, status);
            Assert.Equal(bytes, File.ReadAllBytes(path));
            // The parts' temporary files (tmp*.tmp) are gone once the file is put back.
            Assert.Empty(Directory.GetFiles(temp, "tmp*"));
        }

        // A download stopped part-way and disposed with the stream it owns reports that stream's length and no success.
        [Fact]
        public void ATransferDisposedPartWayReportsItsLengthAndNoSuccess()
        {
            // The ObservableStream owns a 1000-byte MemoryStream, so disposing it also disposes
            // the inner stream.
            var stream = new ObservableStream(new MemoryStream(new byte[1000]), disposeStream: true);
            Amazon.CloudDrive.Services.Events.Models.FileDownloadCompletedEvent completed = null;
            using (stream.TransferCompleted<Amazon.CloudDrive.Services.Events.Models.FileDownloadCompletedEvent>("part.jpg").Subscribe(e => completed = e))
            {
                // Reads 400 of the 1000 bytes, then disposes before the end is reached.
                Assert.Equal(400, stream.Read(new byte[400], 0, 400));
                System.Threading.Thread.Sleep(5);
                stream.Dispose();
            }
            // The event reports the 400 bytes transmitted out of 1000, and no success because the
            // stream was not read to its end.
            Assert.Equal(400, completed.TransmittedBytes);
            Assert.Equal(1000, completed.TotalBytes);
            Assert.False(completed.Success);
        }

        // Start: the uploader is added again after each changes feed; the removal that makes carries no new
        // items and must not end a transfer state's watch for its own worker.
        [Fact]
        public async Task ATransferStateStillFindsItsWorkerAfterAnotherWorkerIsAddedAgain()
        {
            await Registered();
            var machine = _f.C.Resolve<Amazon.CloudDrive.Infrastructure.State.Workers.IWorkersStateMachine>();
            var downloads = _f.C.Resolve<Amazon.CloudDrive.Infrastructure.State.Transfer.IGlobalDownloadTransferState>();
            // The second AddAndStart of the same worker type must also return true; this is the
            // "added again" case the heading describes.
            Assert.True(await machine.AddAndStart<Amazon.CloudDrive.Diagnostics.CrashReporterWorker>());
            Assert.True(await machine.AddAndStart<Amazon.CloudDrive.Diagnostics.CrashReporterWorker>());
            await machine.AddAndStart<Amazon.CloudDrive.Services.ManualDownload.ManualDownloaderWorker>();
            // A non-null WorkerState means the download transfer state found the downloader worker
            // after the re-add.
            Until(() => downloads.WorkerState != null);
            // Stopping the downloader leaves the shared state machine as it was for later tests.
            await machine.Stop<Amazon.CloudDrive.Services.ManualDownload.ManualDownloaderWorker>();
        }

        // Start: a worker that cannot be resolved fails its own start and leaves the next worker free to start.
        [Fact]
        public async Task AWorkerThatCannotBeResolvedDoesNotHoldUpTheNextWorker()
        {
            await Registered();
            var machine = _f.C.Resolve<Amazon.CloudDrive.Infrastructure.State.Workers.IWorkersStateMachine>();
            // UnregisteredWorker is not in the container, so its start fails. ThrowsAnyAsync
            // accepts any exception type.
            await Assert.ThrowsAnyAsync<Exception>(() => machine.AddAndStart<UnregisteredWorker>());
            // The 20-second limit makes a start that is held up fail instead of hang.
            Assert.True(await machine.AddAndStart<Amazon.CloudDrive.Diagnostics.CrashReporterWorker>().WaitAsync(TimeSpan.FromSeconds(20)));
        }

        // A worker that keeps crashing is restarted until WorkerMaxRestarts crashes within the window; the next
        // step is restarting the app.
        [Fact]
        public async Task AWorkerThatKeepsCrashingEndsInAnAppRestart()
        {
            await Registered();
            var c = _f.C;
            var restarts = new RestartRecorder();
            // A separate state machine whose restart factory returns the recorder, so reaching the
            // crash limit is recorded instead of restarting the app. The using statement disposes
            // it at the end.
            using var machine = new Amazon.CloudDrive.Infrastructure.State.Workers.WorkersStateMachine(c.Resolve<IAppSettings>(), c.Resolve<IClock>(),
                () => restarts, c.Resolve<INetworkDetector>(), c.Resolve<IServiceDetector>(), c.Resolve<IObservable<ICloudDriveEvent>>(),
                c.Resolve<ISchedulers>(), c.Resolve<Mutable<ICustomerSettings>>(), c.Resolve<TickTockTimer>(), c.Resolve<Serilog.ILogger>());
            // The test relies on the container giving the machine this same CrashReporterWorker
            // instance, because it watches that instance's UnhandledException.
            var worker = c.Resolve<Amazon.CloudDrive.Diagnostics.CrashReporterWorker>();
            Assert.True(await machine.AddAndStart<Amazon.CloudDrive.Diagnostics.CrashReporterWorker>());
            try
            {
                // Trace with WorkerMaxRestarts 3: crashes 1 and 2 are each followed by a restart,
                // and the crash below is the third, which must end in an app restart.
                for (var crash = 1; crash < c.Resolve<IAppSettings>().WorkerMaxRestarts; crash++)
                {
                    // Invoking the handler the machine installed counts as one worker crash.
                    var handler = worker.UnhandledException;
                    handler(new InvalidOperationException("crash " + crash));
                    // Restarted: the new start gives the worker a new crash handler.
                    Until(() => worker.UnhandledException != handler);
                }

                // No app restart may happen before the limit is reached.
                Assert.Empty(restarts.Args);
                worker.UnhandledException(new InvalidOperationException("the last crash"));
                Until(() => restarts.Args.Count == 1);
            }
            finally
            {
                await machine.Stop<Amazon.CloudDrive.Diagnostics.CrashReporterWorker>();
            }
        }

        sealed class UnregisteredWorker : Amazon.CloudDrive.Workers.IWorker
        {
            /// <summary>
            /// Fixed metrics and starts and stops that always succeed. The type is never
            /// registered, so only resolving it can fail.
            /// </summary>
            public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CrashReporter;
            public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.CrashReporter;
            public Action<Exception> UnhandledException { get; set; }
            public Task<bool> Start() => Task.FromResult(true);
            public Task<bool> Stop() => Task.FromResult(true);
        }

        /// <summary>
        /// Records quits and rendered log messages in one list, so the assertion below also checks
        /// their order.
        /// </summary>
        sealed class Quits : IAppShutdown, Serilog.Core.ILogEventSink
        {
            public readonly System.Collections.Generic.List<string> Lines = new();
            public void Quit() => Lines.Add("quit");
            public void Kill() { }
            public void Sleep() { }
            public void Emit(Serilog.Events.LogEvent e) => Lines.Add(e.RenderMessage());
        }

        // Restart: the program's own arguments are kept, less its start source and mode (ArgsFilter).
        [Fact]
        public void ARestartKeepsTheProgramsArgumentsButNotItsSourceOrMode()
        {
            // StartupArgs is set through reflection and put back in finally, so later tests see
            // the real arguments.
            var startupArgs = typeof(App).GetProperty(nameof(App.StartupArgs));
            var before = App.StartupArgs;
            startupArgs.SetValue(null, new[] { "/Applications/SolraBex.app/Contents/MacOS/SolraBex", "--crash-show", "--source-autostart", "--enable=Sync" });
            var seen = new Quits();
            try
            {
                // The relaunch here is of the test host, which ends at once without its own arguments.
                new AppRestart(seen, new Serilog.LoggerConfiguration().WriteTo.Sink(seen).CreateLogger()).Restart("--signout");
            }
            finally
            {
                startupArgs.SetValue(null, before);
                // The restart marks the app as quitting (the real quit would end this process).
                App.ShuttingDown = false;
            }

            // Trace: the program path and --enable=Sync are dropped, --crash-show is kept,
            // --source-autostart becomes --source-restart, and --signout is added last.
            Assert.Equal(new[] { "Restarting the app with [\"--crash-show\", \"--source-restart\", \"--signout\"]", "quit" }, seen.Lines);
        }

        sealed class NoWindow : IAuthPortalWindow
        {
            /// <summary>
            /// Any fallback to interactive sign-in fails the test.
            /// </summary>
            public Task<AuthPortalResult> ShowAuthPortal() => throw new InvalidOperationException("the sign-in page was shown");
        }

        // Preferences "Sign out" (null), or the marketplace worker with the app setting DeprecatedMarketplaceIds.
        [Theory]
        [InlineData(null)]
        [InlineData("current")]
        [InlineData("A1OTHERMARKET")]
        public async Task SignOutForgetsTheTokenAtTheServerAndRestartsWithSignout(string deprecated)
        {
            await SignedIn();
            var c = _f.C;
            // The refresh token is kept before sign-out, so the server can be asked about it at
            // the end.
            var refresh = c.Resolve<ITokenProvider>().GetRefreshToken().Value;
            var restarts = new RestartRecorder();
            var signOut = new CustomerSignOut(c.Resolve<IAuthService>(), restarts, c.Resolve<IAppStartup>());
            if (deprecated == null)
            {
                await signOut.SignOut();
            }
            else
            {
                // "current" puts this account's own marketplace on the deprecated list; any other
                // value names an unrelated marketplace.
                var marketplace = deprecated == "current" ? c.Resolve<Amazon.CloudDrive.IDomainProvider>().GetMarketplaceId() : deprecated;
                // A separate settings file and database keep this list out of the shared app
                // settings.
                var file = Path.Combine(TestEnvironment.Home, "deprecated-settings.json");
                File.WriteAllText(file, "{\"DeprecatedMarketplaceIds\":[\"" + marketplace + "\"]}");
                var settings = new AppSettings(new Amazon.CloudDrive.Database.Settings.SettingsDatabase(file));
                var worker = new Amazon.CloudDrive.Workers.LogoutUnsupportedMarketplacesWorker(c.Resolve<TickTockTimer>(), c.Resolve<Serilog.ILogger>(), settings,
                    c.Resolve<Amazon.CloudDrive.IDomainProvider>(), signOut);
                await worker.Start();
                await worker.Stop();
                // For an unrelated marketplace, the token must survive and no restart may be
                // requested.
                if (deprecated != "current")
                {
                    Assert.True(File.Exists(TokenFile));
                    Assert.Empty(restarts.Args);
                    return;
                }

                // The restart may arrive after Stop returns, so the test polls for it.
                Until(() => restarts.Args.Count == 1);
            }

            Assert.False(File.Exists(TokenFile));
            Assert.Equal(new[] { "--signout" }, Assert.Single(restarts.Args));
            // Posting the old refresh token to the token endpoint must now get 400 BadRequest,
            // showing the sign-out also revoked it at the server.
            var answer = await new System.Net.Http.HttpClient().PostAsync(_f.Server.Url + "/auth/token", new System.Net.Http.FormUrlEncodedContent(
                new System.Collections.Generic.Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refresh }));
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, answer.StatusCode);
        }

        [Fact]
        public async Task SignsInWithACodeThenUploadsListsSeesTheChangeAndDownloadsTheFile()
        {
            var c = _f.C;
            // Deleting the token first forces a full sign-in with a code, even when earlier tests
            // left one behind.
            File.Delete(TokenFile);
            await SignIn(c);
            Assert.True(File.Exists(TokenFile));

            var drive = c.Resolve<ICloudDriveService>();
            var root = (await drive.ListNodes("isRoot:true")).Data.Data.Single();
            // The last page of changes carries the current checkpoint, so GetChanges(checkpoint)
            // below returns only what happened after it.
            var checkpoint = (await drive.GetChanges().LastAsync()).Data.Checkpoint;

            var folder = await drive.CreateFolder(new CloudDriveFolderMetadata { Name = "Docs", Parents = new() { root.NodeId } });
            Assert.True(folder.IsSuccessStatusCode, folder.ToString());
            var bytes = Encoding.UTF8.GetBytes("hello from the client " + Guid.NewGuid());
            var file = await drive.CreateFile<UploadResponseNode>(
                new CloudDriveFileMetadata { Name = "a.txt", Parents = new() { folder.Data.NodeId }, Md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)) }, new MemoryStream(bytes));
            Assert.True(file.IsSuccessStatusCode, file.ToString());

            var children = await drive.ListChildren(folder.Data.NodeId);
            Assert.Equal("a.txt", children.Data.Data.Single().Name);
            var changes = await drive.GetChanges(checkpoint).ToList();
            // Pages without data count as having no nodes. The new file's id must appear among the
            // changed nodes.
            Assert.Contains(changes.SelectMany(r => r.Data?.Nodes ?? new()), n => (string)n["id"] == file.Data.NodeId);

            // The downloaded stream is copied into memory and compared byte for byte with the
            // upload.
            var download = await drive.DownloadFile(file.Data.NodeId);
            var back = new MemoryStream();
            await download.Data.CopyToAsync(back);
            Assert.Equal(bytes, back.ToArray());
        }
    }
}
