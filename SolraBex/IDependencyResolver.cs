/*
 * Resolves one or all instances for a type, optionally by contract name; disposable.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive
{
    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType, string contract = null);

        IEnumerable<object> GetServices(Type serviceType, string contract = null);
    }
}
