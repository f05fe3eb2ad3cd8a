/*
 * Registers drag-and-drop types with Autofac: a shared option provider, each concrete
 * IDragDropOption type in this assembly, and a view model that its caller disposes.
 */
using System.Reflection;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.UI.DragDrop;
using Autofac;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Config
{
    [UsedImplicitly]
    public class DragDropModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            var assembly = Assembly.GetExecutingAssembly();
            
            builder.RegisterType<DragDropOptionProvider>().As<IDragDropOptionProvider>().SingleInstance();
            // Matching types resolve as themselves or as IDragDropOption, so an
            // IEnumerable<IDragDropOption> dependency gets one of each.
            builder.RegisterAssemblyTypes(assembly)
                   .Where(t => typeof(IDragDropOption).IsAssignableFrom(t))
                   .AsSelf()
                   .As<IDragDropOption>();
            
            builder.RegisterType<DragDropViewModel>().ExternallyOwned();
        }
    }
}
