/*
 * Registers shared UI commands and the subscription string handler with Autofac. SendLogsCommand
 * and the handler are single shared instances, while the link, sync-folder and quit commands are
 * rebuilt on every resolution.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class SharedUIModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            builder.RegisterType<LaunchCloudDriveLinkCommand>();
            builder.RegisterType<LaunchCloudDriveTermsOfUseLinkCommand>();
            builder.RegisterType<SubscriptionStringHandler>().As<ISubscriptionStringHandler>().SingleInstance();
            builder.RegisterType<SendLogsCommand>().SingleInstance();
            builder.RegisterType<OpenSyncFolderCommand>();
            builder.RegisterType<QuitAppCommand>();
        }
    }
}
