/*
 * Keeps two completed Task<bool> instances, so synchronous rules can return true or false without
 * creating a new task on each call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync.SyncRules.LocalRules
{
    [ExcludeFromCodeCoverage]
    public static class TaskConstants
    {
        public static Task<bool> True { get; } = Task.FromResult(true);
        public static Task<bool> False { get; } = Task.FromResult(false);
    }
}
