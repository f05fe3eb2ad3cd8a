/*
 * Registers the preferences launch command and the preferences and selective-sync view models with
 * Autofac. Each resolution builds a new instance, and the container tracks disposable ones so it
 * can dispose them.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.Preferences.Commands;
using Amazon.CloudDrive.UI.SelectiveSync;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class PreferencesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            builder.RegisterType<LaunchPreferencesWindowCommand>().AsSelf();
            builder.RegisterType<PreferencesViewModel>().AsSelf();
            builder.RegisterType<SelectiveSyncWindowViewModel>().AsSelf();
        }
    }
}
