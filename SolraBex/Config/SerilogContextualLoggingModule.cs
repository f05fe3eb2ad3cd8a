using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Autofac.Core.Activators.Reflection;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// Registers Serilog's ILogger; a component whose constructor takes one gets a logger with its
    /// type as SourceContext. Without a logger given, Log.Logger is read at resolve time, so
    /// components built after the logger is set up log through it.
    /// </summary>
    public class SerilogContextualLoggingModule : Module
    {
        private readonly ILogger _logger;

        public SerilogContextualLoggingModule([CanBeNull] ILogger logger = null)
        {
            _logger = logger;
        }

        private ILogger Root => _logger ?? Log.Logger;

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => Root).As<ILogger>().ExternallyOwned();
        }

        protected override void AttachToComponentRegistration(IComponentRegistry componentRegistry, IComponentRegistration registration)
        {
            if (!(registration.Activator is ReflectionActivator))
            {
                return;
            }
            var type = registration.Activator.LimitType;
            if (!type.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(ILogger))))
            {
                return;
            }
            var parameter = new ResolvedParameter((p, c) => p.ParameterType == typeof(ILogger), (p, c) => Root.ForContext(type));
            registration.Preparing += (sender, e) => e.Parameters = e.Parameters.Concat(new[] { parameter });
        }
    }
}
