using System.Threading.Tasks;
using Amazon.CloudDrive.StartupTasks;

namespace Amazon.CloudDrive.Workflow
{
    /// <summary>
    /// A task that is part of a workflow, and knows where
    /// it sits in the workflow, how to run, and when to run.
    /// </summary>
    public interface IWorkflowTask
    {
        /// <summary>
        /// Unlike IStartupTask, Run here returns a bool and ShouldRun is synchronous.
        /// </summary>
        Task<bool> Run(StartupContext args);

        // Whether or not the IWorkflow should run this task
        bool ShouldRun(StartupContext args);
    }
}
