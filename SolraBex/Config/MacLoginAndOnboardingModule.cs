/*
 * Registers login and onboarding services; the onboarding service is one singleton under three
 * service types, and the Mac login task answers requests for LoginTask.
 */
using Amazon.CloudDrive.Login;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    internal class MacLoginAndOnboardingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<OnboardingWindowService>().As<IOnboardingWindowService>().As<IWindowService>()
                .As<IWindowServiceBase>().SingleInstance();
            builder.RegisterType<MacLoginTask>().As<LoginTask>();
            // The container does not dispose the controller; its owner must.
            builder.RegisterType<LoginWindowController>().ExternallyOwned();
        }
    }
}
