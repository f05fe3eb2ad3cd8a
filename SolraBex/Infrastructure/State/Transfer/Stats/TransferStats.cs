/*
 * Observable holder of transfer counters: six per-state counts and six matching byte totals, each
 * raising ReactiveUI change notifications only when its value actually changes. RemainingCount,
 * RemainingBytes, TotalCount and TotalBytes are computed on read and have no setter, so they never
 * notify on their own. Update brackets each batch of counter writes with changing and changed
 * events for them. Clear zeroes every counter but sends no events for the derived totals, so
 * bindings to those totals refresh only on a later Update.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer.Stats
{
    [ExcludeFromCodeCoverage]
    public class TransferStats : ReactiveLiteObject, ITransferStats
    {
        /// <summary>
        /// Backing fields, written only through RaiseAndSetIfChanged in the setters below.
        /// </summary>
        private int _inProgressCount;
        private int _queuedCount;
        private int _failedCount;
        private int _completedCount;
        private int _canceledCount;
        private int _suspendedCount;
        private long _inProgressBytes;
        private long _queuedBytes;
        private long _failedBytes;
        private long _completedBytes;
        private long _canceledBytes;
        private long _suspendedBytes;

        public int InProgressCount
        {
            get => _inProgressCount;
            set => this.RaiseAndSetIfChanged(ref _inProgressCount, value, nameof(InProgressCount));
        }

        public int QueuedCount
        {
            get => _queuedCount;
            set => this.RaiseAndSetIfChanged(ref _queuedCount, value, nameof(QueuedCount));
        }

        public int FailedCount
        {
            get => _failedCount;
            set => this.RaiseAndSetIfChanged(ref _failedCount, value, nameof(FailedCount));
        }

        public int CompletedCount
        {
            get => _completedCount;
            set => this.RaiseAndSetIfChanged(ref _completedCount, value, nameof(CompletedCount));
        }

        public int CanceledCount
        {
            get => _canceledCount;
            set => this.RaiseAndSetIfChanged(ref _canceledCount, value, nameof(CanceledCount));
        }

        public int SuspendedCount
        {
            get => _suspendedCount;
            set => this.RaiseAndSetIfChanged(ref _suspendedCount, value, nameof(SuspendedCount));
        }

        public long InProgressBytes
        {
            get => _inProgressBytes;
            set => this.RaiseAndSetIfChanged(ref _inProgressBytes, value, nameof(InProgressBytes));
        }

        public long QueuedBytes
        {
            get => _queuedBytes;
            set => this.RaiseAndSetIfChanged(ref _queuedBytes, value, nameof(QueuedBytes));
        }

        public long FailedBytes
        {
            get => _failedBytes;
            set => this.RaiseAndSetIfChanged(ref _failedBytes, value, nameof(FailedBytes));
        }

        public long CompletedBytes
        {
            get => _completedBytes;
            set => this.RaiseAndSetIfChanged(ref _completedBytes, value, nameof(CompletedBytes));
        }

        public long CanceledBytes
        {
            get => _canceledBytes;
            set => this.RaiseAndSetIfChanged(ref _canceledBytes, value, nameof(CanceledBytes));
        }

        public long SuspendedBytes
        {
            get => _suspendedBytes;
            set => this.RaiseAndSetIfChanged(ref _suspendedBytes, value, nameof(SuspendedBytes));
        }

        /// <summary>
        /// Suspended transfers count as remaining, so a batch that is only suspended is not treated
        /// as done.
        /// </summary>
        public int RemainingCount => InProgressCount + QueuedCount + SuspendedCount;

        public long RemainingBytes => InProgressBytes + QueuedBytes + SuspendedBytes;

        /// <summary>
        /// Example: InProgress 2, Queued 3, Suspended 1, Failed 4, Completed 10 and Canceled 0 give
        /// RemainingCount 6 and TotalCount 20.
        /// </summary>
        public int TotalCount => RemainingCount + FailedCount + CompletedCount + CanceledCount;

        public long TotalBytes => RemainingBytes + FailedBytes + CompletedBytes + CanceledBytes;

        /// <summary>
        /// Each zero assignment raises a notification only if the old value was non-zero.
        /// </summary>
        public void Clear()
        {
            InProgressCount = 0;
            QueuedCount = 0;
            FailedCount = 0;
            CompletedCount = 0;
            CanceledCount = 0;
            SuspendedCount = 0;
            InProgressBytes = 0;
            QueuedBytes = 0;
            FailedBytes = 0;
            CompletedBytes = 0;
            CanceledBytes = 0;
            SuspendedBytes = 0;
        }

        /// <summary>
        /// Copies every counter from the value. Counts and bytes are bracketed separately, so
        /// listeners of the derived totals get one changing and one changed event per group, even
        /// when no counter differs.
        /// </summary>
        public void Update(TransferStatsValue value)
        {
            RaisePropertyChanging(nameof(RemainingCount));
            RaisePropertyChanging(nameof(TotalCount));
            InProgressCount = value.InProgressCount;
            QueuedCount = value.QueuedCount;
            FailedCount = value.FailedCount;
            CompletedCount = value.CompletedCount;
            CanceledCount = value.CanceledCount;
            SuspendedCount = value.SuspendedCount;
            RaisePropertyChanged(nameof(RemainingCount));
            RaisePropertyChanged(nameof(TotalCount));

            RaisePropertyChanging(nameof(RemainingBytes));
            RaisePropertyChanging(nameof(TotalBytes));
            InProgressBytes = value.InProgressBytes;
            QueuedBytes = value.QueuedBytes;
            FailedBytes = value.FailedBytes;
            CompletedBytes = value.CompletedBytes;
            CanceledBytes = value.CanceledBytes;
            SuspendedBytes = value.SuspendedBytes;
            RaisePropertyChanged(nameof(RemainingBytes));
            RaisePropertyChanged(nameof(TotalBytes));
        }
    }
}
