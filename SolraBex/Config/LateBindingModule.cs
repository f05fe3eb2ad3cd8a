/*
 * Adds a registration source that Autofac consults for the services it is asked for. For
 * Mutable<T> or LateBound<T>, the source builds a delegate bound to a Getter<T>'s Get method. Get
 * looks T up again on each call. For any other service the source offers nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Builder;
using Autofac.Core;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// Lets any component take a Mutable&lt;T&gt; or LateBound&lt;T&gt;: a getter that resolves T
    /// on each call and gives null while T is not registered (e.g. customer services before
    /// sign-in). Explicit registrations (RegisterMutable) keep precedence.
    /// </summary>
    public class LateBindingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterSource(new LateBindingSource());
        }

        private class LateBindingSource : IRegistrationSource
        {
            public bool IsAdapterForIndividualComponents => false;

            public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<IComponentRegistration>> registrationAccessor)
            {
                var type = (service as IServiceWithType)?.ServiceType;
                if (type == null || !type.IsGenericType ||
                    (type.GetGenericTypeDefinition() != typeof(Mutable<>) && type.GetGenericTypeDefinition() != typeof(LateBound<>)))
                {
                    return Enumerable.Empty<IComponentRegistration>();
                }
                // Uses the requested delegate's type argument, e.g. Mutable<Foo> gives
                // Getter<Foo>.
                var getterType = typeof(Getter<>).MakeGenericType(type.GetGenericArguments());
                var registration = RegistrationBuilder.ForDelegate(type, (c, p) =>
                    {
                        // Getter keeps a resolved IComponentContext rather than c, because the c
                        // passed to an activation delegate is only valid during that activation.
                        var getter = Activator.CreateInstance(getterType, c.Resolve<IComponentContext>());
                        // CreateDelegate requires the delegate type's signature to match Get: no
                        // parameters and a T result.
                        return Delegate.CreateDelegate(type, getter, nameof(Getter<object>.Get));
                    })
                    .As(service)
                    .CreateRegistration();
                return new[] { registration };
            }
        }

        private class Getter<T>
        {
            private readonly IComponentContext _context;

            public Getter(IComponentContext context)
            {
                _context = context;
            }

            public T Get()
            {
                // ResolveOptional gives null for an unregistered T, so the getter yields null
                // until T is registered.
                return (T)_context.ResolveOptional(typeof(T));
            }
        }
    }
}
