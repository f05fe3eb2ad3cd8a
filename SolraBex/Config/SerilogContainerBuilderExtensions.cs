/*
 * Extends Autofac's builder with RegisterLogger, which adds a Serilog contextual-logging module
 * and returns the registrar so calls can be chained.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Autofac.Core.Registration;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// ValidationFlags.None turns off NullGuard's injected checks so logger may be null; builder is
    /// checked by hand instead.
    /// </summary>
    [NullGuard(ValidationFlags.None)]
    [ExcludeFromCodeCoverage]
    public static class SerilogContainerBuilderExtensions
    {
        public static IModuleRegistrar RegisterLogger(this ContainerBuilder builder, ILogger logger = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));
        
            return builder.RegisterModule(new SerilogContextualLoggingModule(logger));
        }
    }
}
