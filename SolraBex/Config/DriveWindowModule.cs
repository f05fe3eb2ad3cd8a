/*
 * Registers the drive window's commands and view models with Autofac, setting a lifetime and
 * ownership for each. Commands and the picker, download and upsell view models get a new instance
 * on each resolution. Most tab and item view models are ExternallyOwned, so whoever resolves them
 * disposes them. Backup configuration is one shared instance.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI.AlbumPicker;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.NavigationMenu;
using Amazon.CloudDrive.UI.UpsellWindow;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class DriveWindowModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            // No lifetime is given, so each resolution builds a fresh command, and the container
            // disposes it with its lifetime scope if it is disposable.
            builder.RegisterType<CancelManualUploadsCommand>();
            builder.RegisterType<CancelManualDownloadsCommand>();
            builder.RegisterType<PauseTransferActivityCommand>();
            builder.RegisterType<ResumeTransferActivityCommand>();
            builder.RegisterType<EditSelectedBackupCommand>();
            builder.RegisterType<RevealSelectedBackupCommand>();
            
            // ExternallyOwned stops the container from disposing these, so the code that resolves
            // one must dispose it. Each resolution still builds a new instance.
            builder.RegisterType<DriveWindowViewModel>().ExternallyOwned();
            builder.RegisterType<RestoreTabViewModel>().ExternallyOwned();
            builder.RegisterType<SyncStatusTabViewModel>().ExternallyOwned();
            builder.RegisterType<BackupScreenViewModel>().ExternallyOwned();
            builder.RegisterType<HomeTabViewModel>().ExternallyOwned();
            builder.RegisterType<MenuViewModel>().ExternallyOwned();
            
            builder.RegisterType<RestoreItemsViewModel>().ExternallyOwned();
            builder.RegisterType<SyncItemsViewModel>().ExternallyOwned();
            builder.RegisterType<BackupItemsViewModel>().ExternallyOwned();
            builder.RegisterType<OneTimeBackupItemsViewModel>().ExternallyOwned();
            builder.RegisterType<ScheduledBackupItemsViewModel>().ExternallyOwned();
            builder.RegisterType<EmptyBackupStateViewModel>().ExternallyOwned();
            builder.RegisterType<ThisDayPhotoViewModel>().ExternallyOwned();
            builder.RegisterType<DelightersViewModel>().ExternallyOwned();
            builder.RegisterType<YourStatsViewModel>().ExternallyOwned();
            builder.RegisterType<RecentUploadsViewModel>().ExternallyOwned();
            // SingleInstance makes every consumer in the container share one backup configuration
            // object, so state set on it from one view is seen by the others.
            builder.RegisterType<BackupConfigurationViewModel>().SingleInstance();

            builder.RegisterType<CloudDrivePickerViewModel>();
            builder.RegisterType<AlbumPickerViewModel>();
            builder.RegisterType<CloudDriveDownloadViewModel>();

            builder.RegisterType<UpsellWindowViewModel>();
            // Unlike the upsell view model above, the first-run window's view model is left for
            // its caller to dispose.
            builder.RegisterType<FtueWindowViewModel>().ExternallyOwned();
        }
    }
}
