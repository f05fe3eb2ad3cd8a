/*
 * Resolves services from an Autofac container by type and an optional contract, where a contract
 * becomes the key of a keyed service. Register adds delegate registrations to the live component
 * registry. ServiceRegistrationCallback listens to that registry's Registered event to tell a
 * caller when a matching service appears. Dispose disposes the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The app's service locator over the Autofac container. Registrations made through it go into
    /// the container, so constructor injection and Mutable getters see them too; the latest one wins.
    /// </summary>
    public class AutofacDependencyResolver : IMutableDependencyResolver
    {
        private readonly IContainer _container;

        public AutofacDependencyResolver(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        [CanBeNull]
        public object GetService(Type serviceType, string contract = null)
        {
            // ResolveOptional returns null rather than throwing when nothing is registered for the
            // type or the key.
            return contract == null
                ? _container.ResolveOptional(serviceType)
                : _container.ResolveOptionalService(new KeyedService(contract, serviceType));
        }

        public IEnumerable<object> GetServices(Type serviceType, string contract = null)
        {
            // Resolving IEnumerable<T> returns every registration for T, and an empty sequence
            // when there are none, not just the latest one.
            var collectionType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            var services = contract == null
                ? _container.Resolve(collectionType)
                : _container.ResolveNamed(contract, collectionType);
            return ((System.Collections.IEnumerable)services).Cast<object>();
        }

        public void Register(Func<object> factory, Type serviceType, string contract = null)
        {
            // The container will not dispose what the factory returns. With no sharing set, the
            // factory runs on each resolve.
            var builder = RegistrationBuilder.ForDelegate(serviceType, (c, p) => factory()).ExternallyOwned();
            if (contract == null)
            {
                builder.As(serviceType);
            }
            else
            {
                builder.Named(contract, serviceType);
            }
            // Registering on the built container's registry raises Registered, which drives the
            // callbacks set up by ServiceRegistrationCallback.
            _container.ComponentRegistry.Register(builder.CreateRegistration());
        }

        public IDisposable ServiceRegistrationCallback(Type serviceType, [CanBeNull] string contract, Action<IDisposable> callback)
        {
            // Builds the same service identity that Register produces: typed without a contract,
            // keyed by the contract otherwise.
            Service service = contract == null ? (Service)new TypedService(serviceType) : new KeyedService(contract, serviceType);
            var subscription = new SingleAssignmentDisposable();
            EventHandler<ComponentRegisteredEventArgs> handler = (s, e) =>
            {
                if (e.ComponentRegistration.Services.Contains(service))
                {
                    // Passes the subscription itself, so the callback can unsubscribe from inside.
                    callback(subscription);
                }
            };
            _container.ComponentRegistry.Registered += handler;
            // Set before the loop below, so a callback that disposes the subscription there really
            // detaches the handler.
            subscription.Disposable = Disposable.Create(() => _container.ComponentRegistry.Registered -= handler);
            // Registrations that already exist are reported as well.
            foreach (var unused in _container.ComponentRegistry.RegistrationsFor(service))
            {
                // Runs once for each existing registration, so two earlier registrations give two
                // calls.
                callback(subscription);
            }
            return subscription;
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
