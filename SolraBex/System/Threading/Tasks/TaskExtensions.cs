/*
 * Extension helpers for waiting on tasks, timing them out, and logging their faults, plus a
 * wrapper that turns task outcomes into values. The WaitAsync overloads return at once when the
 * task has already completed. Otherwise they block a thread-pool thread on Task.Wait. The TimeSpan
 * overload converts to milliseconds and passes the call to the int overload. WrapWhenAll sends
 * each task through Wrap, so failures become WrapResult values instead of faulting the combined
 * task.
 */
using Amazon.CloudDrive;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    [ExcludeFromCodeCoverage]
    public static class TaskExtensions
    {
        /// <summary>
        /// Only checks the argument; the task is neither awaited nor observed.
        /// </summary>
        public static void InBackground(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }
        }

        public static Task WaitAsync(this Task task, CancellationToken cancellationToken)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // IsCompleted is also true for faulted or canceled tasks, so their exceptions are not
            // surfaced on this path.
            if (task.IsCompleted)
            {
                return Task.FromResult(true);
            }

            return Task.Run(() =>
            {
                // Cancellation makes Wait throw OperationCanceledException, which leaves the
                // returned task canceled.
                task.Wait(cancellationToken);
            }, cancellationToken);
        }

        public static Task<bool> WaitAsync(this Task task, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // Convert.ToInt32 rounds fractional milliseconds, so 1.5 ms becomes 2. Durations above
            // int.MaxValue milliseconds throw OverflowException.
            return task.WaitAsync(Convert.ToInt32(timeout.TotalMilliseconds), cancellationToken);
        }

        public static Task<bool> WaitAsync(this Task task, int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            if (task.IsCompleted)
            {
                return Task.FromResult(true);
            }

            return Task.Run(() =>
            {
                // Returns false when the timeout elapses first; with a 500 ms timeout and an
                // unfinished task, the result is false.
                return task.Wait(millisecondsTimeout, cancellationToken);
            }, cancellationToken);

        }

        /// <summary>
        /// Start throws unless the task is unstarted. The race is between the delay and the
        /// completion source, not the started task. The result is true only when the completion
        /// source finishes before the timeout. The delay is never canceled.
        /// </summary>
        public static async Task<bool> StartWithTimeout(this Task task, TaskCompletionSource<bool> taskCompletionSource, TimeSpan timeoutTimeSpan)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }
            if (taskCompletionSource == null)
            {
                throw new ArgumentNullException(nameof(taskCompletionSource));
            }

            task.Start();
            var delayTask = Task.Delay(timeoutTimeSpan);
            var newResultTask = await Task.WhenAny(delayTask, taskCompletionSource.Task).ConfigureAwait(false);
            return newResultTask != delayTask;
        }

        public static Task ObserveFaults(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // The continuation completes once the exception, if any, has been logged, whatever the
            // antecedent's outcome.
            return task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    App.Logger.Error(t.Exception, "Default task fault observer triggered.");
                }
            });
        }

        public static Task<WrapResult<T>[]> WrapWhenAll<T>(this IEnumerable<Task<T>> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            return Task.WhenAll(tasks.Select(Wrap<T>));
        }

        private static async Task<WrapResult<T>> Wrap<T>(Task<T> task)
        {
            try
            {
                var result = await task.ConfigureAwait(false);
                return new WrapResult<T>(result);
            }
            catch (Exception ex)
            {
                // Cancellation also arrives here as an OperationCanceledException and is stored as
                // a failure.
                return new WrapResult<T>(ex);
            }
        }
    }

    /// <summary>
    /// Holds either a result or an exception, never both; IsSuccess tells which one is set.
    /// </summary>
    public sealed class WrapResult<T>
    {
        public WrapResult(T result)
        {
            // Inside Wrap, a task that returns null throws here. That ArgumentNullException is
            // then caught and stored as a failed WrapResult.
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            IsSuccess = true;
            TaskResult = result;
        }

        public WrapResult(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }

            IsSuccess = false;
            Exception = ex;
        }

        public bool IsSuccess { get; }

        public T TaskResult { get; }

        public Exception Exception { get; }
    }
}
