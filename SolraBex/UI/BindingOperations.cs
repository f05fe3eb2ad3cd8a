using System.Collections;
using NullGuard;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Stub implementation to make starting up xamarin binding easier;
    /// does not provide thread-safety guarentees.
    /// </summary>
    public class BindingOperations : IBindingOperations
    {
        #region Public Methods
        public void EnableCollectionSynchronization([NullGuard(ValidationFlags.Arguments | ValidationFlags.NotEmpty)] IEnumerable collection, [NullGuard(ValidationFlags.Arguments)]object context)
        {
        }

        public void DisableCollectionSynchronization([NullGuard(ValidationFlags.Arguments | ValidationFlags.NotEmpty)]IEnumerable colelction)
        {
        }
        #endregion
    }
}
