/*
 * Registers the push notification service behind its interface and the worker under its own type,
 * both as single instances shared across the Autofac container.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.PushNotifications;
using Autofac;

namespace Amazon.CloudDrive.Config
{
   [ExcludeFromCodeCoverage]
   public class PushNotificationsModule : Module
   {
      protected override void Load(ContainerBuilder builder)
      {
         base.Load(builder);

         builder.RegisterType<PushNotificationService>()
                .As<IPushNotificationService>()
                .SingleInstance();

         builder.RegisterType<PushNotificationWorker>()
                .AsSelf()
                .SingleInstance();
      }
   }
}
