/*
 * Base class for workflow steps: Run checks ShouldRun, then calls the subclass's InternalRun and
 * turns a fault into false.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.StartupTasks;
using System.Threading.Tasks;
using System;
using Args = Amazon.CloudDrive.StartupTasks.StartupContext;

namespace Amazon.CloudDrive.Workflow
{
    [ExcludeFromCodeCoverage]
    public abstract class WorkflowTask : IWorkflowTask
    {
        protected abstract Task<bool> InternalRun(Args args);

        public virtual string Name => GetType().Name;

        public virtual Task<bool> Run(Args args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // Check if this should run right now.
            if (!ShouldRun(args))
            {
                // A skipped task reports success, so WorkflowManager.Run continues to the next
                // task.
                return Task.FromResult(true);
            }
            // A faulted InternalRun returns false instead of throwing, which stops the remaining
            // tasks in WorkflowManager.Run.
            return InternalRun(args).ContinueWith(t => t.Exception == null ? t.Result : false);
        }

        public virtual bool ShouldRun(Args args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            return true;
        }
    }
}
