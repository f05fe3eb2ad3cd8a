/*
 * Completes a TaskCompletionSource without throwing when its task is already finished. Each method
 * tries to set the outcome, and if the TrySet call reports failure, it logs a warning with the
 * value and the current stack trace instead.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    public static class TaskCompletionSourceExtensions
    {
        public static void SafeSetException<T>(this TaskCompletionSource<T> tcs, Exception ex)
        {
            if (tcs == null) throw new ArgumentNullException(nameof(tcs));
            if (ex == null) throw new ArgumentNullException(nameof(ex));

            if (!tcs.TrySetException(ex))
            {
                App.Logger.Warning($"Attempted to set Exception {ex} on a Task that is in a finalized state. {Environment.NewLine}{Environment.StackTrace}");
            }
        }

        public static void SafeSetResult<T>(this TaskCompletionSource<T> tcs, T result)
        {
            if (tcs == null) throw new ArgumentNullException(nameof(tcs));
            // A null result is rejected, so these helpers cannot complete a reference-typed task
            // with null.
            if (result == null) throw new ArgumentNullException(nameof(result));

            if (!tcs.TrySetResult(result))
            {
                App.Logger.Warning($"Attempted to set Result {result} on a Task that is in a finalized state or disposed. {Environment.NewLine}{Environment.StackTrace}");
            }
        }
    }
}
