/*
 * Tracks whether a folder cold boot is running through a TaskCompletionSource. Starting creates a
 * fresh source and finishing completes it; when no boot has been started, waiters get an
 * already-completed task.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
	public class FolderColdBootInfo : IFolderColdBootInfo
	{
		private TaskCompletionSource<bool> _foldersColdBootTask;

		public bool IsColdBooting
		{
			get { return _foldersColdBootTask != null && !_foldersColdBootTask.Task.IsCompleted; }
		}

		public void SetColdBootingStarted()
		{
			// Replaces any earlier source, so callers awaiting the previous task keep waiting
			// unless that boot was finished first.
			_foldersColdBootTask = new TaskCompletionSource<bool>();
		}

		public void SetColdBootingFinished()
		{
			// TrySetResult returns false rather than throwing on a repeated finish, and the
			// null-conditional makes a finish before any start a no-op.
			_foldersColdBootTask?.TrySetResult(true);
		}

		public Task<bool> ColdBootingFinished
		{
			get { return _foldersColdBootTask?.Task ?? Task.FromResult(true); }
		}
	}
}
