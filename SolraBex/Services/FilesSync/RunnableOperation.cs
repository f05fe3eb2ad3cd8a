/*
 * Pairs an operation to run with the sync context that produced it, and SyncContext's enumerator
 * wraps each operation from TryMoveNext in one. Both values are required and fixed after
 * construction, and null throws ArgumentNullException.
 */
using System;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public class RunnableOperation
    {
        public RunnableOperation(ISyncContext context, Operation operation)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            Context = context;
            Operation = operation;
        }

        [NotNull] public ISyncContext Context { get; }

        [NotNull] public Operation Operation { get; }
    }
}
