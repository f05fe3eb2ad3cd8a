/*
 * Registers the executing assembly's workflow types with Autofac so that WorkflowManager.Run can
 * resolve each task by its concrete Type.
 */
using Autofac;
using Serilog;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.StartupTasks;
using Args = Amazon.CloudDrive.StartupTasks.StartupContext;

namespace Amazon.CloudDrive.Workflow
{
    [ExcludeFromCodeCoverage]
    public class WorkflowModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            var thisAssembly = Assembly.GetExecutingAssembly();
            // Task types are registered under their interfaces and under themselves, with
            // Autofac's default of a new instance per resolution.
            builder.RegisterAssemblyTypes(thisAssembly).Where(t => typeof(IWorkflowTask).IsAssignableFrom(t)).AsImplementedInterfaces().AsSelf();
            builder.RegisterGeneric(typeof(WorkflowManagerTask<>)).AsSelf();

            // Managers are single instances, shared whether they are resolved as WorkflowManager
            // or by their own type.
            builder.RegisterAssemblyTypes(thisAssembly)
                .Where(t => typeof(WorkflowManager).IsAssignableFrom(t))
                .As<WorkflowManager>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
