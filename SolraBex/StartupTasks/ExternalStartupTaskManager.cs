/*
 * Runs a fixed list of startup tasks one after another on a thread-pool thread. Each type in Tasks
 * is resolved from the Splat service locator and asked whether it should run with the shared
 * StartupContext. If so, it is run and awaited before the next type is resolved, so the array
 * order is the execution order.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI;
using ReactiveUI;
using Serilog;
using Splat;

namespace Amazon.CloudDrive.StartupTasks
{
    public static class ExternalStartupTaskManager
    {
        public static Task Run(StartupContext args)
        {
            return Task.Run(async () =>
            {
                foreach (var task in Tasks)
                {
                    App.Logger.Information("running {0}", task);

                    // A type the locator cannot resolve is logged as fatal and throws, which
                    // faults the returned task and stops every task after it in the list.
                    IStartupTask startupTask = (IStartupTask)Locator.Current.GetService(task);
                    if (startupTask == null)
                    {
                        var msg = "The type " + task.Name + " was not hooked up in AutoFac.";
                        App.Logger.Fatal(msg);
                        throw new NotImplementedException(msg);
                    }

                    var shouldRun = await startupTask.ShouldRun(args).ConfigureAwait(false);
                    if (shouldRun)
                    {
                        await startupTask.Run(args).ConfigureAwait(false);
                    }
                }
            });
        }

        static readonly Type[] Tasks = new[]
        {
            typeof(NetworkAvailabilityTask),
            typeof(UploadArgStartupTask),
            typeof(ShowSyncFolderStartupTask),
            typeof(ShowDriveWindowStartupTask),
            typeof(ShowSyncStatusWindowStartupTask),
            typeof(ShowReleaseNotesWindowTask),
        };
    }
}
