using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules
{
    /// <summary>
    /// Base of the local and cloud rules: a match test, and an operation taken from the factory and
    /// given the node, last synced node and record it is about.
    /// </summary>
    public abstract class OperationRule : IOperationRule
    {
        private readonly LateBound<Operation> _op;

        protected OperationRule(LateBound<Operation> op)
        {
            _op = op;
        }

        public abstract Task<bool> IsMatch(Node cloudNode, Node lastSyncNode, FilesSyncRecord fileSyncRecord, SyncEvent syncEvent, CancellationToken cancellationToken);

        // Null for a rule built with no operation (the no-change rules): the resolver then tries the next rule.
        [JetBrains.Annotations.CanBeNull]
        public virtual Operation GetOperation([JetBrains.Annotations.CanBeNull] Node cloudNode, [JetBrains.Annotations.CanBeNull] Node lastSyncNode, [JetBrains.Annotations.CanBeNull] FilesSyncRecord fileSyncRecord)
        {
            var operation = _op?.Invoke();
            if (operation != null)
            {
                operation.CloudNode = cloudNode;
                operation.LastSyncNode = lastSyncNode;
                operation.FileRecord = fileSyncRecord;
            }

            return operation;
        }
    }

    public abstract class LocalRule : OperationRule, ILocalRule
    {
        protected LocalRule(LateBound<Operation> op) : base(op)
        {
        }
    }

    public abstract class CloudRule : OperationRule, ICloudRule
    {
        protected CloudRule(LateBound<Operation> op) : base(op)
        {
        }
    }
}
