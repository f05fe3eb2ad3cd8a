/*
 * Turns synchronization of a bound collection on, with a context object, and off again.
 */
using System.Collections;

namespace Amazon.CloudDrive.UI
{
    public interface IBindingOperations
    {
        void EnableCollectionSynchronization(IEnumerable collection, object context);
        void DisableCollectionSynchronization(IEnumerable collection);
    }
}
