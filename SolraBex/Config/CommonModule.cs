/*
 * Builds the application's Autofac container registrations. Load first scans the executing
 * assembly for database, worker, startup-task and event-handler types, then registers the
 * remaining services one by one. Two HTTP message handlers, one built with the auth service and
 * customer settings and one built without them, are each wrapped in AmazonDelegatingHandler. These
 * wrappers feed an HttpClient and three named IHttpClient registrations that differ in timeout and
 * handler, and CloudDriveService, PhotosService and MultipartUploadService pick clients by name.
 * Several concrete services are registered AsSelf, while their interface resolves to a Retriable
 * type.
 */
namespace Amazon.CloudDrive.Config
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reactive.Concurrency;
    using System.Reflection;
    using System.Threading;

    using global::Amazon.CloudDrive.Database;
    using global::Amazon.CloudDrive.Database.Settings;
    using global::Amazon.CloudDrive.Diagnostics.Metrics;
    using global::Amazon.CloudDrive.Diagnostics.Xray;
    using global::Amazon.CloudDrive.Helpers;
    using global::Amazon.CloudDrive.Infrastructure;
    using global::Amazon.CloudDrive.Infrastructure.Stats;
    using global::Amazon.CloudDrive.Infrastructure.Stats.Aggregation;
    using global::Amazon.CloudDrive.Services;
    using global::Amazon.CloudDrive.Services.Authentication;
    using global::Amazon.CloudDrive.Services.CloudDrive;
    using global::Amazon.CloudDrive.Services.CloudDrive.Model;
    using global::Amazon.CloudDrive.Services.Cognito;
    using global::Amazon.CloudDrive.Services.Events;
    using global::Amazon.CloudDrive.Services.Feedback;
    using global::Amazon.CloudDrive.Services.FileSystem;
    using global::Amazon.CloudDrive.Services.MultipartUpload;
    using global::Amazon.CloudDrive.Services.Photos;
    using global::Amazon.CloudDrive.Services.Photos.DelightersCache;
    using global::Amazon.CloudDrive.Services.Schedules;
    using global::Amazon.CloudDrive.StartupTasks;
    using global::Amazon.CloudDrive.UI;
    using global::Amazon.CloudDrive.UI.Feedback;
    using global::Amazon.CloudDrive.Workers;
    using global::Amazon.Client.Metrics;

    using global::Autofac;

    using IFeedbackProvider = Client.Metrics.IFeedbackProvider;
    using IThumbnailService = global::Amazon.CloudDrive.Services.Photos.IThumbnailService;
    using AmazonHttpMessageHandler = global::Amazon.Auth.Map.AmazonHttpMessageHandler;

    /// <summary>
    /// Autofac module loaded when the container is built; it holds no state of its own, and all of
    /// its work happens inside Load.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CommonModule : Autofac.Module
    {
        /// <summary>
        /// Registers the multipart upload types. Concrete MultipartUploadService is exposed only as
        /// itself, while IMultipartUploadService resolves to RetriableMultipartUploadService, so
        /// consumers of the interface receive the retriable type.
        /// </summary>
        private static void RegisterMultipartComponents(ContainerBuilder builder)
        {
            // A lambda is used because the client must be chosen by name; resolving IHttpClient by
            // type alone would not reach a registration added only under a name.
            builder.Register(
                c =>
                new MultipartUploadService(
                    c.ResolveNamed<IHttpClient>("CloudDriveFileTransferHttpClient"),
                    c.Resolve<IEndpointsProvider>(),
                    c.Resolve<IPartCoordinator>(),
                    c.Resolve<IAppSettings>(),
                    c.Resolve<Mutable<ICustomerSettings>>())).SingleInstance().AsSelf();

            // Singleton, so every consumer of IMultipartUploadService shares one instance.
            builder.RegisterType<RetriableMultipartUploadService>().SingleInstance().As<IMultipartUploadService>();

            // AsImplementedInterfaces exposes the type under every interface it implements, all
            // backed by the same singleton.
            builder.RegisterType<CheckProgressService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AbortMultipartUploadService>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>
        /// Registration order matters only where several registrations provide the same service:
        /// Autofac returns the last one for a single resolve and all of them for an IEnumerable
        /// resolve.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // The assembly scans below find only types in the assembly that contains this module.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            // Database
            builder.RegisterAssemblyTypes(executingAssembly).Where(t => typeof(BaseDatabase).IsAssignableFrom(t)).AsImplementedInterfaces().As<BaseDatabase>().SingleInstance();

            // Workers
            builder.RegisterAssemblyTypes(executingAssembly).Where(t => typeof(IWorker).IsAssignableFrom(t)).AsImplementedInterfaces().AsSelf().SingleInstance();

            // Startup Tasks
            builder.RegisterAssemblyTypes(executingAssembly).Where(t => typeof(IStartupTask).IsAssignableFrom(t)).AsImplementedInterfaces().AsSelf();
            // Open generic with no lifetime, so each closed type is built on demand and a new
            // instance is created per resolve.
            builder.RegisterGeneric(typeof(WorkerTask<>)).AsSelf();
            builder.RegisterGeneric(typeof(WorkerWarmupTask<>)).AsSelf();

            // Event Handlers
            builder.RegisterAssemblyTypes(executingAssembly).Where(
                t => typeof(ICloudDriveEventHandler).IsAssignableFrom(t) || typeof(ITransferEventHandler).IsAssignableFrom(t)
                     || typeof(IXrayReport).IsAssignableFrom(t) || typeof(IPerformanceEventHandler).IsAssignableFrom(t)
                     || typeof(IConditionalCloudDriveEventHandler).IsAssignableFrom(t)
                     || typeof(IConditionalTransferEventHandler).IsAssignableFrom(t)).AsImplementedInterfaces().SingleInstance();

            // Autofac's base Module.Load adds no registrations, so calling it here does not change
            // which registration wins.
            base.Load(builder);

            // Diagnostics/Metrics
            builder.RegisterType<TickTockTimer>().SingleInstance().AsSelf();

            // CloudDrive
            builder.RegisterType<ParallelDownloadManager>().AsSelf();

            // Infrastructure
            builder.RegisterType<AppInfo>().AsImplementedInterfaces().SingleInstance();
            // Qualified so that it does not clash with System.Environment, since System is
            // imported.
            builder.RegisterType<Infrastructure.Environment>().As<IEnvironment>().SingleInstance();
            builder.RegisterType<AppStatus>().As<IAppStatus>().SingleInstance();

            // Cloud Stats
            builder.RegisterType<CloudStats>().As<ICloudStats>().SingleInstance();

            // No lifetime is given, so a new provider is built for each resolve.
            builder.RegisterType<RandomAggregationStatProvider>().AsSelf();
            builder.RegisterType<ColdBootStatus>().As<IColdBootStatus>().SingleInstance();
            // DateStats, LocationStats and ThingsStats are all exposed as IAggregationStat.
            // Resolving IEnumerable<IAggregationStat> yields all three, while a single
            // IAggregationStat resolve gets ThingsStats, the last one registered. AsSelf shares
            // the same singleton instance.
            builder.RegisterType<DateStats>().As<IAggregationStat>().AsSelf().SingleInstance();
            builder.RegisterType<LocationStats>().As<IAggregationStat>().AsSelf().SingleInstance();
            builder.RegisterType<ThingsStats>().As<IAggregationStat>().AsSelf().SingleInstance();

            // Instance per dependency, unlike most registrations around it.
            builder.RegisterType<DomainProvider>().As<IDomainProvider>();
            builder.RegisterType<ServiceDetector>().As<IServiceDetector>().SingleInstance();
            builder.RegisterType<FolderColdBootInfo>().As<IFolderColdBootInfo>().SingleInstance();
            // One Localization type serves both this app's ILocalization and the Auth.Map one. No
            // lifetime is set, so each resolve builds a separate object.
            builder.RegisterType<Localization>().As<ILocalization>().As<global::Amazon.Auth.Map.ILocalization>();

            builder.RegisterType<MetricsClientConfiguration>().As<IMetricsClientConfiguration>();
            // IFeedbackProvider here is the Client.Metrics interface, selected by the using alias
            // at the top.
            builder.RegisterType<MetricsFeedbackProvider>().As<IFeedbackProvider>();

            // Web Proxy Service
            builder.RegisterType<WebProxyService>().As<IWebProxyService>().SingleInstance();

            // Http Message Handlers
            builder.Register(
                    c =>
                    {
                        // Built in a lambda because the handler needs the auth service and the
                        // shared customer settings at construction time.
                        var handler = new CloudDriveHttpMessageHandler(c.Resolve<global::Amazon.Auth.Map.IAuthService>(), c.Resolve<Mutable<ICustomerSettings>>());

                        // With redirects off, 3xx responses come back to the caller instead of
                        // being followed by the handler. The Supports checks guard platforms where
                        // these properties cannot be set.
                        if (handler.SupportsRedirectConfiguration)
                        {
                            handler.AllowAutoRedirect = false;
                        }

                        if (handler.SupportsAutomaticDecompression)
                        {
                            // Requests advertise gzip and deflate, and matching responses are
                            // decompressed before callers read them.
                            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        }

                        // The proxy is applied after the other settings, so the handler is fully
                        // configured before it is returned.
                        c.Resolve<IWebProxyService>().ConfigureProxy(handler);
                        return handler;
                    }).As<CloudDriveHttpMessageHandler>().ExternallyOwned();

            // Same redirect, decompression and proxy setup as above, but for the handler
            // constructed without the auth service or customer settings.
            builder.Register(
                    c =>
                    {
                        var handler = new AmazonHttpMessageHandler();

                        if (handler.SupportsRedirectConfiguration)
                        {
                            handler.AllowAutoRedirect = false;
                        }

                        if (handler.SupportsAutomaticDecompression)
                        {
                            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        }

                        c.Resolve<IWebProxyService>().ConfigureProxy(handler);
                        return handler;
                    }).As<AmazonHttpMessageHandler>().ExternallyOwned();

            // Open generic wrapper around either message handler. ExternallyOwned and
            // per-dependency, so each client gets its own chain, and the container never disposes
            // it.
            builder.RegisterGeneric(typeof(AmazonDelegatingHandler<>)).AsSelf().ExternallyOwned();

            // Http client configuration
            builder.Register(
                c =>
                    {
                        // Plain HttpClient registered under its own type. It uses the handler
                        // built without auth, has a 30-second timeout and sends the user agent as
                        // name/version. A new client and handler chain are created for each
                        // resolve.
                        var appInfo = c.Resolve<IAppInfo>();
                        var handler = c.Resolve<AmazonDelegatingHandler<AmazonHttpMessageHandler>>();
                        var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
                        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version));
                        return client;
                    });

            // Authenticated service client with a 30-second timeout. It is registered AsSelf and
            // also under the name used by CloudDriveService and PhotosService.
            builder.Register(
                    c =>
                        {
                            var appInfo = c.Resolve<IAppInfo>();
                            var handler = c.Resolve<AmazonDelegatingHandler<CloudDriveHttpMessageHandler>>();
                            var client = new AmazonHttpClient(handler)
                                             {
                                                 Timeout                 = TimeSpan.FromSeconds(30),
                                                 UserAgent               = new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version)
                                             };
                            return client;
                        }).AsSelf().Named<IHttpClient>("CloudDriveServiceHttpClient");

            // Uses the handler built without auth and sets no Timeout, so AmazonHttpClient's own
            // default applies.
            builder.Register(
                    c =>
                        {
                            var appInfo = c.Resolve<IAppInfo>();
                            var handler = c.Resolve<AmazonDelegatingHandler<AmazonHttpMessageHandler>>();
                            var client  = new AmazonHttpClient(handler)
                                              {
                                                  UserAgent = new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version)
                                              };
                            return client;
                        }).AsSelf().Named<IHttpClient>("UnauthenticatedFileTransferHttpClient");

            // Authenticated transfer client with an infinite timeout, so long uploads and
            // downloads are not cut off by the client. Because it is the last AsSelf registration
            // of AmazonHttpClient, resolving AmazonHttpClient by type returns this client.
            builder.Register(
                    c =>
                        {
                            var appInfo = c.Resolve<IAppInfo>();
                            var handler = c.Resolve<AmazonDelegatingHandler<CloudDriveHttpMessageHandler>>();
                            var client  = new AmazonHttpClient(handler)
                                                {
                                                    Timeout = Timeout.InfiniteTimeSpan,
                                                    UserAgent = new ProductInfoHeaderValue(appInfo.HttpUserAgentName, appInfo.Version)
                                                };
                            return client;
                        }).AsSelf().Named<IHttpClient>("CloudDriveFileTransferHttpClient");


            // Settings are kept in app-settings.json under LocalStoragePath. SingleInstance keeps
            // one SettingsDatabase for that file for the container's lifetime.
            builder.Register(
                    c =>
                    {
                        var appInfo = c.Resolve<IAppInfo>();
                        var settingsDatabase = new SettingsDatabase(Path.Combine(appInfo.LocalStoragePath, "app-settings.json"));
                        return new AppSettings(settingsDatabase);
                    }).As<IAppSettings>().SingleInstance();

            // Same pattern as app settings, but backed by a separate file,
            // feedback-campaign.config.
            builder.Register(
                    c =>
                    {
                        var appInfo = c.Resolve<IAppInfo>();
                        var settingsDatabase = new SettingsDatabase(Path.Combine(appInfo.LocalStoragePath, "feedback-campaign.config"));
                        return new FeedbackCampaignSettings(settingsDatabase);
                    }).As<IFeedbackCampaignSettings>().SingleInstance();

            // SingleInstance lets every component that resolves this registration share one
            // instance, including the handler, CloudDriveService and MultipartUploadService, which
            // take Mutable<ICustomerSettings>.
            builder.RegisterMutable<ICustomerInfo>().SingleInstance();
            builder.RegisterMutable<ICustomerSettings>().SingleInstance();
            builder.RegisterMutable<IFeedbackCampaignInteractions>().SingleInstance();
            builder.RegisterType<CustomerSignOut>().As<ICustomerSignOut>();
            builder.RegisterMutable<IAccountInfo>().SingleInstance();
            builder.RegisterType<AccountInfo>().As<IAccountInfo>().SingleInstance();

            // Receives all three named clients. A single singleton is exposed both as itself and
            // as IEndpointsProvider, so PhotosService and MultipartUploadService read endpoints
            // from this same instance.
            builder.Register(
                    c => new CloudDriveService(
                        c.ResolveNamed<IHttpClient>("CloudDriveServiceHttpClient"),
                        c.ResolveNamed<IHttpClient>("UnauthenticatedFileTransferHttpClient"),
                        c.ResolveNamed<IHttpClient>("CloudDriveFileTransferHttpClient"),
                        c.Resolve<IAppSettings>(),
                        c.Resolve<IAppInfo>(),
                        c.Resolve<Mutable<ICustomerSettings>>(),
                        c.Resolve<IDomainProvider>(),
                        c.Resolve<ILocalization>(),
                        c.Resolve<Serilog.ILogger>())).SingleInstance().AsSelf().As<IEndpointsProvider>();
            // ICloudDriveService resolves to the retriable type; the concrete CloudDriveService is
            // reachable only through AsSelf or IEndpointsProvider.
            builder.RegisterType<RetriableCloudDriveService>().SingleInstance().As<ICloudDriveService>();
            builder.RegisterType<CloudDriveStorageService>().As<ICloudDriveStorageService>();
            builder.RegisterType<LegacyUploader>().As<ILegacyUploader>();
            builder.RegisterType<SimpleUploader>().As<ISimpleUploader>();
            builder.RegisterType<NodeService>().As<INodeService>().SingleInstance();

            // IThumbnailService here is the Photos interface, selected by the using alias.
            builder.RegisterType<ThumbnailWorker>().As<IThumbnailService>().SingleInstance();
            builder.RegisterType<DelighterWorker>().As<IDelighterService>().SingleInstance();
            // One cache is registered for each closed notification type, so ThisDay and Stories
            // notifications resolve to different caches.
            builder.RegisterType<ThisDayNotificationCache>().As<IDelightersNotificationCache<Services.PopupNotificationCenter.ThisDay.ThisDayNotification>>().SingleInstance();
            builder.RegisterType<StoriesNotificationCache>().As<IDelightersNotificationCache<Services.PopupNotificationCenter.Story.StoriesNotification>>().SingleInstance();

            // Uses the 30-second authenticated service client and the shared endpoints provider.
            builder.Register(
                    c => new PhotosService(
                        c.ResolveNamed<IHttpClient>("CloudDriveServiceHttpClient"),
                        c.Resolve<IAppSettings>(),
                        c.Resolve<Mutable<ICustomerInfo>>(),
                        c.Resolve<IEndpointsProvider>())).SingleInstance().AsSelf();
            // IPhotosService resolves to the retriable type, while PhotosService stays reachable
            // AsSelf.
            builder.RegisterType<RetriablePhotosService>().SingleInstance().As<IPhotosService>();
            // PartCoordinator is registered after this call; that is fine, because dependencies
            // are resolved only after the container is built.
            CommonModule.RegisterMultipartComponents(builder);
            builder.RegisterType<PartCoordinator>().SingleInstance().As<IPartCoordinator>();
            builder.RegisterType<MultipartUploader>().As<IMultipartUploader>();

            // Cognito
            builder.RegisterType<CognitoIdentityService>().AsSelf().SingleInstance();

            // FileSystem
            builder.RegisterType<FileSystemWalker>().As<IFileSystemWalker>().SingleInstance();
            // Registered under its own type with no lifetime, so a new enumerator is created for
            // each resolve.
            builder.RegisterType<StandardFileSystemEnumerator>().As<StandardFileSystemEnumerator>();

            // The EventLoopScheduler is created once, here in Load, not per resolve. Each of the
            // four event services gets its own scheduler, which runs its work on one dedicated
            // thread. Exposing the service as IObservable lets subscribers resolve the event
            // stream directly from the same singleton.
            builder.RegisterType<EventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler())).As<IEventService>()
                .As<IObservable<ICloudDriveEvent>>().SingleInstance();
            // Transfer events get their own scheduler, separate from the cloud-drive event loop.
            builder.RegisterType<TransferEventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler())).As<ITransferEventService>()
                .As<IObservable<ITransferEvent>>().SingleInstance();
            // Backup events likewise run on their own scheduler.
            builder.RegisterType<BackupEventService>()
                .WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler())).As<IBackupEventService>()
                .As<IObservable<Services.Events.Models.IBackupEvent>>().SingleInstance();
            // Performance events also get a separate scheduler instance.
            builder.RegisterType<PerformanceEventService>().WithParameter(new TypedParameter(typeof(IScheduler), new EventLoopScheduler()))
                .As<IPerformanceEventService>().As<IObservable<Services.Events.Models.IPerformanceEvent>>().SingleInstance();

            builder.RegisterType<CloudDriveWebNavigator>().As<ICloudDriveWebNavigator>().SingleInstance();
            builder.RegisterType<RxAppSchedulers>().As<ISchedulers>().SingleInstance();
            builder.RegisterType<ObservableFileSystemWatcherFactory>().As<IObservableFileSystemWatcherFactory>().SingleInstance();

            builder.RegisterType<AppModeHandler>().As<IAppModeHandler>().SingleInstance();
            // Open generic per-dependency registration, resolved for each closed type on demand.
            builder.RegisterGeneric(typeof(WarmUpTask<>)).AsSelf();

            builder.RegisterType<AutoSaveCloudChanges>().As<IAutoSaveCloudChanges>();

            builder.RegisterType<PathUtility>().As<IPathUtility>();

            builder.RegisterType<AllowedScheduleFolderStrategy>().As<IAllowedScheduleFolderStrategy>();

            builder.RegisterType<ExternalDriveService>().As<IExternalDriveService>();

            // SingleInstance on an open generic gives one shared queue per closed type argument,
            // not one queue for all types.
            builder.RegisterGeneric(typeof(WindowQueue<>)).As(typeof(IWindowQueue<>)).SingleInstance();

            // Singleton, so every consumer of IClock shares one Clock.
            builder.RegisterType<Clock>().As<IClock>().SingleInstance();

            builder.RegisterType<XrayReporter>().As<IXrayReporter>().SingleInstance();
            builder.RegisterType<FeedbackService>().As<IFeedbackService>().SingleInstance();
            builder.RegisterType<FeedbackViewService>().As<IFeedbackViewService>().SingleInstance();

            builder.RegisterType<WebCookieManager>().As<IWebCookieManager>().SingleInstance();

            // Last registration in Load.
            builder.RegisterType<AccountStatusValidator>().As<IAccountStatusValidator>().SingleInstance();
        }
    }
}
