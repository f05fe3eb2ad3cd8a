/*
 * Registers manual upload and download services with Autofac, mostly as singletons, plus one file
 * filter shared by all consumers. The upload strategy is chosen each time it is resolved, from the
 * current app settings.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class ManualTransferModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            RegisterUploadTypes(builder);
            RegisterDownloadTypes(builder);
            
            builder.RegisterType<FileFilter>().As<IFileSystemFilter>().SingleInstance();
        }

        private static void RegisterUploadTypes(ContainerBuilder builder)
        {
            builder.RegisterType<SchedulesDatabase>().As<ISchedulesDatabase>().SingleInstance();
            builder.RegisterMutable<IManualUploadDatabase>().SingleInstance();
            builder.RegisterMutable<IManualUploadService>().SingleInstance();
            // One registration exposes two services, so IManualUploadDatabase and
            // IAutoSaveDatabase resolve to the same single instance.
            builder.RegisterType<ManualUploadDatabase>().As<IManualUploadDatabase>().As<IAutoSaveDatabase>().SingleInstance();
            builder.RegisterType<SchedulesManager>().As<ISchedulesManager>().SingleInstance();
            // Both strategies are registered as themselves so the factory below can resolve them
            // by concrete type. Without these registrations those Resolve calls would throw.
            builder.RegisterType<SmallFileSizeUploadStrategy>().AsSelf();
            builder.RegisterType<WeighedUploadStrategy>().AsSelf();
            
            builder.Register<IUploadStrategy>((context, parameters) =>
            {
                var appSettings = context.Resolve<IAppSettings>();
                // "weighed" selects the weighed strategy and "small-large" the small-file one.
                // Null, "Small-Large" or any other value falls through to the weighed default
                // below.
                switch (appSettings.UploadStrategyType)
                {
                    case "weighed": return context.Resolve<WeighedUploadStrategy>();
                    case "small-large": return context.Resolve<SmallFileSizeUploadStrategy>();
                }
                
                return context.Resolve<WeighedUploadStrategy>();
            }).As<IUploadStrategy>();
        }

        private static void RegisterDownloadTypes(ContainerBuilder builder)
        {
            //Download types
            builder.RegisterMutable<IManualDownloadDatabase>().SingleInstance();
            builder.RegisterMutable<IManualDownloadService>().SingleInstance();
            builder.RegisterType<ManualDownloadCommand>().AsSelf();
        }
    }
}
