using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Enforces a single async task to run at a time and coalesces subsequent invocations
	/// into a single queued run.
	/// This is useful in cases where MVVM ViewModels provide a command which
	/// can initiate some long-running task that should not be run multiple times.
	/// </summary>
	public class ExecutionLockWithDedupedQueue : IDisposable
	{
		/// <summary>
		/// The async action.
		/// </summary>
		private readonly Func<Task> _asyncAction;

		/// <summary>
		/// The lock.
		/// </summary>
		private readonly object _lock;

		/// <summary>
		/// The error subject.
		/// </summary>
		private readonly Subject<Exception> _errorSubject;

		/// <summary>
		/// The current task. Non-null if currently executing.
		/// </summary>
		private Task _currentTask;

		/// <summary>
		/// A value indicating whether an action has queued up to run.
		/// </summary>
		private bool _queued;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecutionLockWithDedupedQueue"/> class.
		/// </summary>
		/// <param name="asyncAction">The async action to execute.</param>
		public ExecutionLockWithDedupedQueue(Func<Task> asyncAction)
		{
			if (asyncAction == null)
			{
				throw new ArgumentNullException(nameof(asyncAction));
			}

			_lock = new object();
			_asyncAction = asyncAction;

			_errorSubject = new Subject<Exception>();
		}

		/// <summary>
		/// Requests the task to be executed.
		/// </summary>
		public void RequestExecute()
		{
			lock (_lock)
			{
				if (_currentTask != null)
				{
					_queued = true;
				}
				else
				{
					// We use Task.Run to execute the task on a thread-pool thread.
					// This allows it to outlive some blocking operation on the calling thread.
					_currentTask = Task.Run(ExecuteAsync);
				}
			}
		}

		/// <summary>
		/// The execute async task.
		/// </summary>
		/// <returns>The <see cref="Task"/>.</returns>
		private async Task ExecuteAsync()
		{
			Monitor.Enter(_lock);
			do
			{
				_queued = false;
				Monitor.Exit(_lock);

				try
				{
					await _asyncAction().ConfigureAwait(false);
				}
				catch (Exception e)
				{
					_errorSubject.OnNext(e);
				}

				Monitor.Enter(_lock);
			}
			while (_queued);
			_currentTask = null;
			Monitor.Exit(_lock);
		}

		/// <summary>
		/// Gets a sequence of errors thrown by the command.
		/// </summary>
		public IObservable<Exception> Errors => _errorSubject;

		/// <summary>
		/// Clean up resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clean up resources here.
		/// </summary>
		/// <param name="disposing">Whether managed resources are disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Task currentTask;
				lock (_lock)
				{
					currentTask = _currentTask;
				}

				if (currentTask == null)
				{
					_errorSubject?.Dispose();
				}
				else
				{
					// Release resources only once the running action has finished.
					currentTask.ContinueWith(
						t =>
						{
							_errorSubject?.Dispose();
							t.Dispose();
						},
						TaskScheduler.Default);
				}
			}
		}
	}
}
