/*
 * Registers the Mac UI: the window manager, a default Rx scheduler and the services for the app's
 * windows, most of them as singletons. Many services are exposed under several interfaces from a
 * single registration, so each such singleton is the same object whichever interface resolves it.
 * Services also registered as IWindowServiceBase can be gathered together by resolving a
 * collection of that interface.
 */
using System.Reactive.Concurrency;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.CampaignWindow;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.ScheduledBackupConfigurationView;
using Amazon.CloudDrive.UI.ErrorWindow;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.UI.StartupWindow;
using Amazon.CloudDrive.UI.StatusPopup;
using Amazon.CloudDrive.UI.UpsellWindow;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    public class MacUiModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<WindowManager>()
                .As<IWindowManager>()
                .SingleInstance()
                .AsSelf();
            // The delegate returns the Rx default scheduler, which is a static instance, so every
            // IScheduler resolve gets the same object even though the registration is not marked
            // SingleInstance.
            builder.Register(c => Scheduler.Default).As<IScheduler>();

            // One DriveWindowService backs five service types, including the drive window
            // controller and the cloud node provider, so callers of any of the five share one
            // object.
            builder.RegisterType<DriveWindowService>().As<IDriveWindowService>()
                .As<UI.DriveWindow.DriveMainView.IDriveWindowController>()
                .As<IAsyncWindowService<DriveWindowParams>>()
                .As<IWindowServiceBase>().As<ICloudNodeProvider>()
                .SingleInstance();

            builder.RegisterType<ReleaseNotesWindowService>().As<IReleaseNotesWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance();

            builder.RegisterType<AboutWindowService>().As<IAboutWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance();

            builder.RegisterType<SelectiveSyncWindowService>().As<ISelectiveSyncWindowService>().SingleInstance();

            builder.RegisterType<DiagnosticsWindowService>().As<IDiagnosticsWindowService>().SingleInstance();

            // DiagnosticViewModel here and BindingOperations below are not singletons; each
            // resolve creates a new one.
            builder.RegisterType<DiagnosticViewModel>().AsSelf();

            builder.RegisterType<BackupConfigurationWindowService>()
                .As<IBackupConfigurationWindowService>()
                .As<IAsyncWindowService<BackupConfigurationParams>>()
                .SingleInstance();

            // The auto connect service is also resolvable as the async window service for
            // DriveDetails parameters.
            builder.RegisterType<AutoConnectWindowService>().As<IAutoConnectWindowService>()
                .As<IAsyncWindowService<Services.FileSystem.DriveDetails>>().SingleInstance();

            builder.RegisterType<StartupWindowService>().As<IStartupWindowService>().As<IWindowServiceBase>()
                .SingleInstance();

            builder.RegisterType<Amazon.CloudDrive.UI.ActivityWindow.ActivityWindowService>().As<IActivityWindowService>()
                .SingleInstance();
            
            builder.RegisterType<BindingOperations>().As<IBindingOperations>();

            builder.RegisterType<StatusPopupWindowService>().As<IStatusPopupWindowService>().AsSelf()
                .SingleInstance();

            builder.RegisterType<UpsellWindowService>()
                .As<IUpsellWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance()
                .AsSelf();

            builder.RegisterType<FtueWindowService>()
                .As<IFtueWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance()
                .AsSelf();

            // ErrorWindowService is exposed as the backup error window service interface and as
            // its concrete type, sharing one instance. When IWindowServiceBase is resolved singly
            // rather than as a collection, Autofac returns the most recently registered component
            // for it.
            builder.RegisterType<ErrorWindowService>()
                .As<IBackupErrorWindowService>()
                .As<IWindowServiceBase>()
                .SingleInstance()
                .AsSelf();
        }
    }
}
