/*
 * Registers the onboarding page and window view models under their own types and the onboarding
 * info behind its interface, each as one Autofac instance that every consumer shares.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.OnboardingWindow;

namespace Amazon.CloudDrive.Config
{
   [ExcludeFromCodeCoverage]
   public class OnboardingModule : Module
   {
      protected override void Load(ContainerBuilder builder)
      {
         base.Load(builder);

         builder.RegisterType<SyncOnboardingPageViewModel>()
                .AsSelf()
                .SingleInstance();

         builder.RegisterType<OnboardingViewModel>()
                .AsSelf()
                .SingleInstance();

         // Exposed only as IOnboardingInfo, so asking the container for OnboardingInfo itself does
         // not resolve.
         builder.RegisterType<OnboardingInfo>()
                .As<IOnboardingInfo>()
                .SingleInstance();
      }
   }
}
