/*
 * Registers core services with Autofac: storage, updates, sync and backup path mapping, scanners
 * and the sync rule engine. Rules and operations are found by scanning this assembly. A factory
 * delegate then builds the single Resolver, resolving each rule type that Resolver lists. Most
 * services are singletons.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.AutoFixError;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Amazon.CloudDrive.Services.FilesSync.SyncRules;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Services.Upsell;
using Amazon.CloudDrive.StartupTasks;
using Autofac;
using Serilog;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class ServicesModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var assembly = Assembly.GetExecutingAssembly();
            
            // No lifetime is given here or for the reupload handler and the two contexts below, so
            // each resolution builds a new instance.
            builder.RegisterType<BackupStorageService>().As<IBackupStorageService>();
            builder.RegisterType<AppUpdateService>().As<IAppUpdateService>().SingleInstance();
            builder.RegisterType<CompatibilityChecker>().As<ICompatibilityChecker>().SingleInstance();
            builder.RegisterType<ReuploadNodeHandler>().AsSelf();
            builder.RegisterType<SyncContext>().As<ISyncContext>();
            builder.RegisterType<ManualUploadContext>().As<IManualUploadContext>();
            builder.RegisterType<UpsellAvailabilityService>().As<IUpsellAvailabilityService>().SingleInstance();
            builder.RegisterType<BusinessMetricService>().As<IBusinessMetricService>().SingleInstance();

            //FilesSync
            builder.RegisterType<FilesSyncStorageService>()
                   .As<IFilesSyncStorageService>()
                   .SingleInstance();
                   
            builder.RegisterType<FilesSyncMetadata>()
                   .As<IFilesSyncMetadata>()
                   .SingleInstance();
            
            builder.RegisterType<SyncPathMapper>()
                   .As<ISyncPathMapper>()
                   .SingleInstance();

            builder.RegisterType<SelectiveSyncService>()
                   .As<ISelectiveSyncService>()
                   .SingleInstance();
            // Resolving the concrete SelectiveSyncService returns the interface's singleton rather
            // than a second instance. The cast throws InvalidCastException if
            // ISelectiveSyncService is registered to another type.
            builder.Register(c => (SelectiveSyncService)c.Resolve<ISelectiveSyncService>()).AsSelf();

            builder.RegisterMutable<IFolderScannerService>();
            // Rules are exposed as themselves so the Resolver factory can resolve them by Type,
            // and as their interfaces for ordinary injection.
            builder.RegisterAssemblyTypes(assembly)
                   .Where(t => typeof(IRule).IsAssignableFrom(t))
                   .AsSelf()
                   .AsImplementedInterfaces();

            // Concrete Operation types are built on each resolution, and ExternallyOwned leaves
            // disposing them to whoever resolves them.
            builder.RegisterAssemblyTypes(assembly)
                   .Where(t => typeof(Operation).IsAssignableFrom(t))
                   .AsSelf()
                   .AsImplementedInterfaces()
                   .ExternallyOwned();

            // Because of SingleInstance, this runs only on the first resolution of IResolver.
            // Every listed rule type must be registered and must implement the interface it is
            // cast to, or resolution fails.
            builder.Register(c =>
            {
                var localRules = Resolver.LocalRuleTypes.Select(t => (ILocalRule)c.Resolve(t)).ToList();
                var cloudRules = Resolver.CloudRuleTypes.Select(t => (ICloudRule)c.Resolve(t)).ToList();
                var operationRules = Resolver.OperationConflictRuleTypes.Select(t => (IRuleConflictRule)c.Resolve(t)).ToList();
                var logger = c.Resolve<ILogger>().ForContext("SourceContext", nameof(Resolver));
                var doNothingRule = c.Resolve<DoNothingRule>();
                var fixTransferTypeRule = c.Resolve<FixTransferTypeRule>();
                
                return new Resolver(localRules, cloudRules, operationRules, logger, doNothingRule, fixTransferTypeRule);
            }).As<IResolver>().SingleInstance();

            //Desktop backups
            builder.RegisterType<DoNothingRule>();
            // The factory above resolves this rule and DoNothingRule. Registering them after it
            // still works, because the delegate runs only when IResolver is resolved from the
            // built container.
            builder.RegisterType<FixTransferTypeRule>();
            builder.RegisterType<AutoFixErrorService>().As<IAutoFixErrorService>().SingleInstance();
            builder.RegisterType<BackupPathMapper>().As<IBackupPathMapper>().SingleInstance();
            builder.RegisterMutable<IBackupScannerService>();
            builder.RegisterType<EnumerationService>().As<IEnumerationService>().SingleInstance();
            builder.RegisterType<BackupFileChangeDetector>().As<IBackupFileChangeDetector>().SingleInstance();
        }
    }
}
