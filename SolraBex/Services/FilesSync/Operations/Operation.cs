using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using SQLite;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Base for one sync step on a single file record. Run owns the lifecycle: slot, CanRun,
    /// running registration, InternalRun, then persisting the outcome and rescanning conflicts.
    /// </summary>
    public abstract class Operation : IDisposable, IEquatable<Operation>
    {
        /// <summary>
        ///     The internal completion status of the Operation <seealso cref="Run" />.
        ///     To change the OperationStatus of Operation fail accordingly in <code cref="InternalRun" />.
        ///     It is most likely not needed to change this field or use it in if clauses in the implementation.
        /// </summary>
        public OperationState State { get; private set; }

        [NotNull] protected IFilesSyncDatabase FilesSyncDatabase { get; }
        protected ILogger Log { get; }
        public ConcurrentQueue<Operation> Conflicts { get; } = new ConcurrentQueue<Operation>();

        protected Operation([NotNull] IFilesSyncDatabase filesSyncDatabase,
                            ILogger logger)
        {
            FilesSyncDatabase = filesSyncDatabase;
            Log = logger;
        }
        
        /// <summary>
        ///     If any of the supplied cloudNode is null, the operation will request a fetch of a new node, before it will
        ///     perform its operation.<br />
        ///     The relation between CloudDriveNode and the LocalFilePath is established through the
        ///     <see cref="FilesSyncService" />.
        ///     It guarantees consistency and autonomously updates the relation between CloudDriveNodes and their local paths
        ///     avoiding duplicates.
        /// </summary>
        public Node CloudNode { get; set; }

        /// <summary>
        /// SyncOperations might have the CloudNode of their previous state to compare against.
        /// </summary>
        public Node LastSyncNode { get; set; }

        /// <summary>
        ///     The FileRecord of the Operation.<br />
        ///     The FileRecord represents both the state in the local database, wrapping the CloudDriveNode as well as it
        ///     holds the
        ///     LocalFile.
        /// </summary>
        [NotNull]
        public virtual FilesSyncRecord FileRecord { get; set; }


        public virtual SyncTransferType TransferType => FileRecord.TransferType;
        public virtual SyncStatus Status => FileRecord.Status;
        public string Name => GetType().Name;

        public virtual bool CanCancel { get; } = false;

        public virtual FileHashType FileHashType => FileHashType.Unknown;
        public virtual string FileHash { get; }

        public virtual void Dispose()
        {
        }
        
        protected virtual CancellationToken GetInternalCancellationToken() => CancellationToken.None;

        public virtual Task<bool> CanRun([NotNull] ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException("context", "[NullGuard] context is null.");

            return Task.FromResult(true);
        }

        /// <summary>
        ///     Method for derived Operations to implement the actual Filesystem and Cloud-Drive interactions.<br />
        ///     <br /><see cref="Operation" />s MUST NOT throw exceptions - they are intended to be handled set the
        ///     Operation
        ///     themselves.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken">
        ///     Ability to cancel the operation using the global FilesSyncService-cancellation token
        ///     created and associated set the SyncContext.
        /// </param>
        /// <returns>
        ///     false if the operation didn't seem to have succeeded as intended. true if it did succeed. Typically this
        ///     method should
        ///     always return true, but if it determines in course of its execution that the requested operation did not go
        ///     as wished, this should result in returning false to force the runner to mark this operation as needing
        ///     another trial.
        /// </returns>
        /// <remarks>
        ///     Use cancellationToken when appropriate and only then.
        /// </remarks>
        protected abstract Task<bool> InternalRun([NotNull] ISyncContext context,
                                                  CancellationToken cancellationToken);

        public virtual bool TryGetSlot(ISyncContext context, [CanBeNull] out IDisposable slot)
        {
            if (context == null)
                throw new ArgumentNullException("context", "[NullGuard] context is null.");

            slot = Disposable.Empty;
            return true;
        }

        public async Task<OperationStatus> Run(ISyncContext context, CancellationToken contextCancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException("context", "[NullGuard] context is null.");

            // Checked before taking a slot so a cancelled context never holds a transfer slot,
            // even briefly.
            if (contextCancellationToken.IsCancellationRequested)
                return OperationStatus.ContextCanceled;

            if (!TryGetSlot(context, out var slot))
                return OperationStatus.CouldNotGetSlot;

            // The slot is released on every return path below, including CouldNotRun and
            // CouldNotSetRunning.
            using (slot)
            {
                bool canRun;

                try
                {
                    // An exception from CanRun is recorded through Suspend and reported as
                    // Suspended rather than thrown to the caller.
                    canRun = await CanRun(context, contextCancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Suspend(exception);
                    return OperationStatus.Suspended;
                }

                if (!canRun)
                    return OperationStatus.CouldNotRun;

                // Registration with the context can fail, and then nothing runs and no status is
                // written to the database.
                if (!context.TrySetRunning(this, out var runningSlot))
                    return OperationStatus.CouldNotSetRunning;
                
                // The context token calls Cancel, so derived classes can stop work through their
                // own internal token.
                using (runningSlot)
                using (contextCancellationToken.Register(Cancel))
                {
                    App.AddHealthMetric("SyncOperation", new System.Collections.Generic.Dictionary<string, long>
                    {
                        { GetType().Name, 1 }
                    });

                    bool resolved;
                    Exception uncaught = null;
                    // Stays FailedForUnknownReason when the failure path runs but Suspend cannot
                    // update the database.
                    var resolvedStatus = OperationStatus.FailedForUnknownReason;

                    try
                    {
                        var internalToken = GetInternalCancellationToken();
                        // A token that is already cancelled throws here, before State becomes
                        // Running. That throw is then handled like any other failure.
                        internalToken.ThrowIfCancellationRequested();
                        State = OperationState.Running;
                        resolved = await InternalRun(context, internalToken).ConfigureAwait(false);
                    }
                    catch (Exception exception)
                    {
                        resolved = false;
                        uncaught = exception;
                    }

                    try
                    {
                        // A true result only sets LastSynced. Complete decides Completed or
                        // Waiting from the context's IsResolved check.
                        if (resolved)
                        {
                            FileRecord.LastSynced = DateTimeOffset.Now;
                            var isResolved = await context.IsResolved(this, contextCancellationToken).ConfigureAwait(false);
                            Complete(isResolved, out resolvedStatus);
                        }
                        else
                        {
                            // uncaught is null when InternalRun returned false without throwing,
                            // so Suspend records TransferError.None and RetryReason.None.
                            if (Suspend(uncaught))
                                resolvedStatus = OperationStatus.Suspended;
                        }
                    }
                    catch (OperationCanceledException operationCanceledException)
                    {
                        if (Suspend(operationCanceledException))
                            resolvedStatus = OperationStatus.Suspended;
                    }
                    catch (UniqueConstraintViolationException exception)
                    {
                        resolvedStatus = OperationStatus.FailedForUnknownReason;
                        if (!HandleUniqueConstraintViolation(exception))
                            App.WriteCrashLog(HealthMetrics.Crash.Operation, exception,
                                              $"[UniqueConstraintViolationException][{Name}] Operation.Run Exception");
                    }
                    catch (Exception exception)
                    {
                        resolvedStatus = OperationStatus.FailedForUnknownReason;
                        Log.Fatal("failed to finalize {op} resolving with {status}", this, resolvedStatus);
                        App.WriteCrashLog(HealthMetrics.Crash.Operation, exception,
                                          $"[Unknown][{Name}] Operation.Run Exception");    
                    }

                    // Set before RescanConflicts, and from here IsConflictingOperation and
                    // AddConflict treat this operation as inactive.
                    State = OperationState.Finished;
                    RescanConflicts();

                    return resolvedStatus;
                }
            }
        }

        /// <summary>
        ///     Persist the operation state in the database.
        ///     Make sure to alter the FileRecord <seealso cref="FilesSyncRecord" /> before saving.
        /// </summary>
        /// <remarks>
        ///     <see cref="FilesSyncService" /> is intended to manage the persistency of the Operations within the database and
        ///     might automatically save Operations for
        ///     internal purposes.
        /// </remarks>
        /// <returns></returns>
        public virtual bool Persist()
        {
            // Persisting always queues the record as Waiting, whatever its previous status.
            FileRecord.Status = SyncStatus.Waiting;
            FileRecord.StatusChanged = DateTimeOffset.Now;
            FileRecord.TransferType = TransferType;
            return FilesSyncDatabase.SaveFile(FileRecord, null);
        }

        /// <summary>
        ///     Cancel should do its best to cancel/terminate long-running actions in its run method.
        ///     After this everything should just move on and clean up.
        /// </summary>
        public virtual void Cancel()
        {
        }
        public virtual bool IgnoreConflictingOperationCheck { get; }
        /// <summary>
        /// Two unfinished operations conflict when they share a record id, uuid, node id or local
        /// path, or when one path lies under the other. Id 0 and null fields never count as a
        /// match.
        /// </summary>
        public virtual bool IsConflictingOperation([CanBeNull] Operation op)
        {
            if (State == OperationState.Finished)
                return false;
            
            if (ReferenceEquals(op, null))
                return false;

            if (ReferenceEquals(this, op))
                return false;

            if(op.IgnoreConflictingOperationCheck)
                return false;

            if (FileRecord != null && op.FileRecord != null)
            {
                if (FileRecord.Id > 0 && Equals(FileRecord.Id, op.FileRecord.Id))
                    return true;

                if (FileRecord.Uuid != null && Equals(FileRecord.Uuid, op.FileRecord.Uuid))
                    return true;

                if (FileRecord.NodeId != null && Equals(FileRecord.NodeId, op.FileRecord.NodeId))
                    return true;

                if (FileRecord.LocalPath != null && Equals(FileRecord.LocalPath, op.FileRecord.LocalPath))
                    return true;

                // Child of the other record
                if (FileRecord.LocalPath != null && PathEx.IsPathChildOf(FileRecord.LocalPath, op.FileRecord.LocalPath))
                    return true;

                // Parent of the other record
                if (FileRecord.LocalPath != null)
                {
                    // The own path is passed as the directory argument, so this matches records
                    // inside this path.
                    var dirName = FileRecord.LocalPath;

                    if(PathEx.IsPathChildOf(op.FileRecord.LocalPath, dirName))
                        return true;
                }
            }

            // Checked only if at least one side has a node, since two null nodes would compare
            // equal.
            if (CloudNode != null || op.CloudNode != null)
            {
                if (Equals(CloudNode?.NodeId, op.CloudNode?.NodeId))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false once finished, so a conflict is never queued on an operation that will not
        /// rescan it.
        /// </summary>
        public bool AddConflict(Operation operation)
        {
            if (ReferenceEquals(operation, null))
                throw new ArgumentNullException("operation", "[NullGuard] operation is null.");

            if (State == OperationState.Finished)
                return false;

            Conflicts.Enqueue(operation);
            return true;
        }

        public virtual bool HandleUniqueConstraintViolation([NotNull] UniqueConstraintViolationException e)
        {
            if (e == null)
                throw new ArgumentNullException("e", "[NullGuard] e is null.");

            // Every attempt is counted, whether or not it succeeds.
            App.AddHealthMetric(HealthMetrics.UniqueConstraintViolation.AttemptedFix, 1, e.Message);
            
            var handled = true;
            // Conflicting records are read before this record is deleted, because the lookup uses
            // it.
            var conflictingRecords = FilesSyncDatabase.GetConflictingRecords(FileRecord, e.Column);

            // A record with Id 0 was never stored, so there is nothing of its own to delete.
            if (FileRecord?.Id != 0)
                handled = FilesSyncDatabase.DeleteFile(FileRecord, true, true);

            if (conflictingRecords != null && conflictingRecords.Count > 0)
            {
                foreach (var conflictingRecord in conflictingRecords.Where(x => x.Id != 0))
                {
                    // After the first failed delete the && stops further deletes, and the result
                    // stays false.
                    handled = handled && FilesSyncDatabase.DeleteFile(conflictingRecord, true, true);
                }
            }
            
            if (handled)
                RescanOnUniqueConstraintViolation();
            return handled;
        }

        public virtual void RescanOnUniqueConstraintViolation()
        {
        }

        public virtual void RescanConflicts()
        {
        }

        public virtual bool ShouldCancelBecauseOfOperation(Operation op)
        {
            if (ReferenceEquals(op, null))
                throw new ArgumentNullException("op", "[NullGuard] op is null.");

            return false;
        }

        /// <summary>
        /// Maps the exception to a status, error and retry reason and stores them. A null exception
        /// gives TransferError.None and RetryReason.None. Returns the database update result.
        /// </summary>
        protected virtual bool Suspend(Exception exc)
        {
            var transferError = exc?.ToTransferError() ?? TransferError.None;
            var syncStatus = transferError.ToSyncStatus();
            var retryReason = exc?.ToRetryReason() ?? RetryReason.None;

            var error = exc != null
                ? $"{exc.GetType().Name} {exc.Message}"
                : "None";

            Log.Error("operation {operationName} suspending (exception: {exception})", this, error);
            Log.Error("operation {operationName} Suspending (status: {status}, error: {errorCode}, retry: {retryReason})",
                this, syncStatus, transferError, retryReason);

            return FilesSyncDatabase.UpdateStatus(FileRecord, syncStatus, DateTimeOffset.Now, transferError, retryReason);
        }

        public virtual bool Complete(bool isResolved, out OperationStatus operationStatus)
        {
            FileRecord.LastSynced = DateTimeOffset.Now;
            FileRecord.Status = isResolved ? SyncStatus.Synced : SyncStatus.Waiting;
            FileRecord.StatusChanged = DateTimeOffset.Now;

            // The cloud node is passed only when resolved, so an unresolved outcome does not bind
            // the record to the node.
            var success = FilesSyncDatabase.SaveFile(FileRecord, isResolved ? CloudNode : null);
            operationStatus = success ? OperationStatus.Completed : OperationStatus.FailedForUnknownReason;
            return success;
        }

        public override string ToString()
        {
            return $"{Name}: {CloudNode?.NodeId}; {FileRecord?.LocalPath}";
        }
        
        public bool Equals(Operation other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (GetType() != other.GetType())
                return false;
            // Operations of different types on the same record are never equal. Equality and
            // GetHashCode use CloudNode and FileRecord only.
            return Equals(CloudNode, other.CloudNode) && Equals(FileRecord, other.FileRecord);
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj is Operation other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (CloudNode != null ? CloudNode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FileRecord?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public static bool operator ==([CanBeNull] Operation left, [CanBeNull] Operation right)
        {
            return Equals(left, right);
        }

        public static bool operator !=([CanBeNull] Operation left, [CanBeNull] Operation right)
        {
            return !Equals(left, right);
        }
    }
}
