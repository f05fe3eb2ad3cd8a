using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure.State.Workers
{
    public static class OperationsHelper
    {
        /// <summary>
        /// Starts a worker (start is its Start method) and routes its unhandled exceptions to
        /// onCrash. Gives (the start ran without throwing, the worker reported it started); a start
        /// that throws goes to onCrash as well.
        /// </summary>
        public static async Task<(bool, bool)> AddAndStart([NotNull] Func<Task<bool>> start, [NotNull] Action<Exception> onCrash)
        {
            if (start == null) throw new ArgumentNullException(nameof(start));
            if (onCrash == null) throw new ArgumentNullException(nameof(onCrash));
            if (start.Target is IWorker worker)
            {
                worker.UnhandledException = onCrash;
            }
            try
            {
                var started = await start().ConfigureAwait(false);
                return (true, started);
            }
            catch (Exception ex)
            {
                onCrash(ex);
                return (false, false);
            }
        }
    }
}
