using System;
using Amazon.CloudDrive.StartupTasks;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using System.Threading.Tasks;
using Serilog;
using Autofac.Core;

namespace Amazon.CloudDrive.Workflow
{
    /// <summary>
    /// Runs startup tasks one at a time in the order GetNextTask hands out their types, stopping at
    /// null.
    /// </summary>
    public abstract class WorkflowManager
    {
        /// <summary>
        /// The first task to run should never be null.
        /// </summary>
        /// <returns>The first task to run.</returns>
        [CanBeNull]
        public abstract Type GetNextTask();

        public abstract void ResetWorkflow();

        [ExcludeFromCodeCoverage]
        public virtual bool ShouldRun(StartupContext args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            return true;
        }

        [ExcludeFromCodeCoverage]
        public Task<bool> Run(StartupContext args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            if (!ShouldRun(args))
            {
                // A skipped workflow counts as success.
                return Task.FromResult(true);
            }
            return Task.Run(async () =>
            {
                var type = GetNextTask();
                while (type != null)
                {
                    try
                    {
                        // Each task type is resolved from the container, so it must be registered
                        // or the run fails.
                        var task = (IWorkflowTask) Locator.Current.GetService(type);
                        if (task == null)
                        {
                            var error = "The type " + type.Name + " was not hooked up in AutoFac.";
                            throw new NotImplementedException(error);
                        }

                        if (task.ShouldRun(args))
                        {
                            var run = await task.Run(args);
                            if (!run)
                            {
                                // A task that returns false stops the later tasks, and the
                                // overall result is false.
                                return false;
                            }
                        }
                    }
                    catch (DependencyResolutionException ex)
                    {
                        var error = "The type " + type.Name + " was not hooked up in AutoFac. " + ex;
                        throw new NotImplementedException(error);
                    }

                    type = GetNextTask();
                }
                // ContinueWith reports false when an exception occurred, so a missing
                // registration or a throwing task gives false.
                return true;
            }).ContinueWith(t => t.Exception == null && t.Result);
        }
    }
}
