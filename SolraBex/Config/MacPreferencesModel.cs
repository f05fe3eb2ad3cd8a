/*
 * Registers the preferences window and the app lifecycle services. PreferencesWindowService is one
 * singleton reached through three interfaces, so all three see the same window state. The command,
 * startup, restart, shutdown and dialog types are created anew on each resolve.
 */
using Autofac;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Preferences.Commands;
using Amazon.CloudDrive.UI.PreferencesWindow;

namespace Amazon.CloudDrive.Config
{
    public class MacPreferencesModel : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<PreferencesWindowService>().As<IPreferencesWindowService>().As<IPreferenceWindowController>().As<IWindowServiceBase>().SingleInstance();
            builder.RegisterType<LaunchPreferencesWindowCommand>();
            builder.RegisterType<AppStartup>().As<IAppStartup>();
            builder.RegisterType<AppRestart>().As<IAppRestart>();
            builder.RegisterType<AppShutdown>().As<IAppShutdown>();
            builder.RegisterType<DialogService>().As<IDialogService>();
        }
    }
}
