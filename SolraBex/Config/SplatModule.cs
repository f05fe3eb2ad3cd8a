/*
 * Registers Splat's ILogManager as a singleton FuncLogManager. Its factory ignores the requested
 * type and, each time it is called, wraps a new ReactiveUILogger in a new WrappingFullLogger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics;
using Autofac;
using Splat;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class SplatModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c =>
            {
                Func<Type, IFullLogger> func = t => new WrappingFullLogger(new ReactiveUILogger());
                return new FuncLogManager(func);
            }).As<ILogManager>().SingleInstance();
        }
    }
}
