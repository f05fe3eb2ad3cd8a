/*
 * Registers helper services for file filtering, photo library access, folder management, the sync
 * folder and hardware change watching.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Helpers;
using Autofac;
using AppSyncFolder = Amazon.CloudDrive.Infrastructure.AppSyncFolder;

namespace Amazon.CloudDrive.Config
{
    internal class HelperModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FileFilter>().As<IFileSystemFilter>();
            builder.RegisterType<PhotoLibraryService>().As<IPhotoLibraryService>();
            // One shared MacFolderManager serves both IFolderManager and direct requests for the
            // concrete class, so any state held in it is the same either way.
            builder.RegisterType<MacFolderManager>()
                .As<IFolderManager>()
                .SingleInstance()
                .AsSelf();

            // The alias resolves this name to the Infrastructure type.
            builder.RegisterType<AppSyncFolder>().As<IAppSyncFolder>();
            builder.RegisterType<ObservableHardwareChangeWatcherFactory>().As<IObservableHardwareChangeWatcherFactory>().SingleInstance();

            base.Load(builder);
        }
    }
}
