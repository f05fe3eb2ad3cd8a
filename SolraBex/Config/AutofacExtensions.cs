/*
 * Adds a registration helper that wraps an optional, deferred resolve of T in Mutable<T>.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Autofac.Features.OwnedInstances;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public static class AutofacExtensions
    {
        public static Autofac.Builder.IRegistrationBuilder<Mutable<T>, Autofac.Builder.SimpleActivatorData, Autofac.Builder.SingleRegistrationStyle> RegisterMutable<T>(
            this ContainerBuilder builder) where T : class
        {
            return builder.Register(context =>
            {
                // The delegate's own context is only valid during this call, so a lasting
                // IComponentContext is captured for later use; ResolveOptional yields null if T is
                // unregistered.
                var localContext = context.Resolve<IComponentContext>();
                return new Mutable<T>(() => localContext.ResolveOptional<T>());
            });
        }
    }
}
