/*
 * Registers the status popup's two commands, its three row view models, the popup view model and
 * the popup notification center with Autofac.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.StatusPopup;

namespace Amazon.CloudDrive.Config
{
   [ExcludeFromCodeCoverage]
   public class StatusPopupWindowModule : Module
   {
      protected override void Load(ContainerBuilder builder)
      {
         base.Load(builder);

         // With no As call, Autofac exposes both commands under their own types, each as one
         // shared instance.
         builder.RegisterType<ExecuteNotificationIntentCommand>()
                .SingleInstance();

         builder.RegisterType<DismissNotificationCommand>()
                .SingleInstance();

         // No lifetime is set on the row view models, so Autofac builds a fresh one on each
         // resolve.
         builder.RegisterType<BackupStateRowViewModel>()
                .AsSelf();

         builder.RegisterType<DownloadStateRowViewModel>()
                .AsSelf();

         builder.RegisterType<SyncStateRowViewModel>()
                .AsSelf();

         // ExternallyOwned stops the container from disposing this view model; whoever resolves it
         // must dispose it.
         builder.RegisterType<StatusPopupViewModel>()
                .AsSelf()
                .ExternallyOwned();

         builder.RegisterType<PopupNotificationCenter>()
                .As<IPopupNotificationCenter>()
                .SingleInstance();
      }
   }
}
