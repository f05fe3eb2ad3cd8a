/*
 * Groups one backup's transfer statistics: the inherited totals plus separate photo, video and
 * other counters, each created empty and never replaced.
 */
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer
{
	public class BackupTransferState : TransferState, IBackupTransferState
	{
		public BackupTransferState()
		{
			PhotoStats = new TransferStats();
			VideoStats = new TransferStats();
			OtherStats = new TransferStats();
		}

		public ITransferStats PhotoStats { get; }
		public ITransferStats VideoStats { get; }
		public ITransferStats OtherStats { get; }
	}
}
