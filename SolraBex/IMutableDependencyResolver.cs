/*
 * Adds registration: Register takes a factory per type and contract, and
 * ServiceRegistrationCallback returns an IDisposable.
 */
using System;

namespace Amazon.CloudDrive
{
    public interface IMutableDependencyResolver : IDependencyResolver
    {
        void Register(Func<object> factory, Type serviceType, string contract = null);

        IDisposable ServiceRegistrationCallback(Type serviceType, string contract,
            Action<IDisposable> callback);
    }
}
