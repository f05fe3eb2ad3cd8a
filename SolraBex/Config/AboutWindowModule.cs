/*
 * Registers the command that closes the about window, as its own concrete type, with a new
 * instance on each resolve.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI.Commands;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class AboutWindowModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<CloseAboutWindowCommand>();
        }
    }
}
