/*
 * Registers the app's shared state with Autofac: the backup, download and sync transfer states,
 * the workers state machine and the app state. Each is one instance exposed only through its
 * interface, so every component that takes one of these interfaces gets the same object and sees
 * the same state.
 */
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Autofac;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Config
{
   [UsedImplicitly]
   public sealed class StateModule : Module
   {
      protected override void Load(ContainerBuilder builder)
      {
         base.Load(builder);

         builder.RegisterType<GlobalBackupTransferState>()
                .As<IGlobalBackupTransferState>()
                .SingleInstance();

         builder.RegisterType<GlobalDownloadTransferState>()
                .As<IGlobalDownloadTransferState>()
                .SingleInstance();

         builder.RegisterType<GlobalSyncTransferState>()
                .As<IGlobalSyncTransferState>()
                .SingleInstance();

         builder.RegisterType<WorkersStateMachine>()
                .As<IWorkersStateMachine>()
                .SingleInstance();

         builder.RegisterType<AppState>()
                .As<IAppState>()
                .SingleInstance();
      }
   }
}
