/*
 * Wires the app's infrastructure and services into an Autofac container by mapping each concrete
 * type to the interface its consumers ask for. Registrations marked SingleInstance share one
 * object for the container's life. The rest (browser launcher, MQTT client, hash service, file
 * system and AppUpdater) get a new object on each resolve. AppUpdater is built by a lambda because
 * it needs an HTTP client registered elsewhere under the name
 * UnauthenticatedFileTransferHttpClient, so resolving it fails if that named registration is
 * absent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Infrastructure.Url;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.IconOverlays;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.Services.PushNotifications.Mqtt;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Preferences;
using Amazon.CloudDrive.UI.PreferencesWindow;
using JetBrains.Annotations;
using ReactiveUI;
using System.Reflection;
using Amazon.Auth.Map;
using Autofac;
using Autofac.Features.Indexed;
using Backtrace;
using Backtrace.Interfaces;
using Splat;

namespace Amazon.CloudDrive.Config
{
    internal class InfrastructureModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(a => new AppUpdater(a.ResolveNamed<Services.IHttpClient>("UnauthenticatedFileTransferHttpClient"), a.Resolve<Serilog.ILogger>(), a.Resolve<IAppShutdown>(), a.Resolve<IAppInfo>(), a.Resolve<IAppSettings>())).As<IAppUpdater>();
            builder.RegisterType<Windows.Infrastructure.PowerChangeEventSource>().As<IPowerChangeEventSource>().SingleInstance();
            builder.RegisterType<NetworkChangeEventSource>().As<INetworkChangeEventSource>().SingleInstance();
            builder.RegisterType<PreloadedMenuBarController>().SingleInstance();
            builder.RegisterType<MenuBarController>().SingleInstance();
            // A single registration exposed both as IAppIconService and as its own type, so both
            // resolve to the same singleton.
            builder.RegisterType<MenuBarAppIconService>().As<IAppIconService>().SingleInstance().AsSelf();
            builder.RegisterType<BrowserLauncher>().As<IBrowserLauncher>();
            builder.RegisterType<ToastNotificationService>().As<IToastNotificationService>().SingleInstance();
            // These are two separate registrations of AppInfo, each its own singleton, so the two
            // interfaces resolve to two different AppInfo objects.
            builder.RegisterType<AppInfo>().As<Auth.Map.IAppInfo>().SingleInstance();
            builder.RegisterType<AppInfo>().As<IAppInfo>().SingleInstance();
            builder.RegisterType<IconOverlayService>().As<IIconOverlayService>().SingleInstance();
            builder.RegisterType<Infrastructure.Mqtt.AmazonMqttClient>().As<IMqttClient>();
            builder.RegisterType<FastHashService>().As<IFastHashService>();
            builder.RegisterType<FileSystem>().As<IFileSystem>();
            builder.RegisterType<DragDropHandler>().As<IDragDropHandler>().SingleInstance();
            builder.RegisterType<UrlRouter>().As<IUrlRouter>().SingleInstance();
            // Scans this assembly and registers every type assignable to IUrlHandler as a
            // singleton under all of its interfaces, so a new handler class is picked up with no
            // change here.
            builder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly())
                .Where(t => typeof(IUrlHandler).IsAssignableFrom(t))
                .AsImplementedInterfaces().SingleInstance();
            base.Load(builder);
        }
    }
}
