/*
 * Holds the state of a transfer tab's status line as bindable properties. Each setter goes through
 * RaiseAndSetIfChanged, so a notification is raised only when a value actually changes. Nothing
 * here computes the counts, byte totals or texts; they are set from outside.
 * ShowErroredItemsString is the only derived property.
 */
namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// The counts and texts of a transfer tab's status line.
    /// </summary>
    public class TransferMessageViewModel : ReactiveLiteObject
    {
        private bool _transferInProgress;
        private string _statusMessageString;
        private int _totalItemCount;
        private int _completedItemCount;
        private int _erroredItemCount;
        private string _erroredItemsString;
        private int _remainingItemCount;
        private int _canceledItemsCount;
        private long _remainingBytes;
        private long _completedBytes;
        private TransferStatusMessageIcon _statusIcon;

        public bool TransferInProgress
        {
            get => _transferInProgress;
            set => RaiseAndSetIfChanged(ref _transferInProgress, value);
        }

        public string StatusMessageString
        {
            get => _statusMessageString;
            set => RaiseAndSetIfChanged(ref _statusMessageString, value);
        }

        public int TotalItemCount
        {
            get => _totalItemCount;
            set => RaiseAndSetIfChanged(ref _totalItemCount, value);
        }

        public int CompletedItemCount
        {
            get => _completedItemCount;
            set => RaiseAndSetIfChanged(ref _completedItemCount, value);
        }

        public int ErroredItemCount
        {
            get => _erroredItemCount;
            set
            {
                RaiseAndSetIfChanged(ref _erroredItemCount, value);
                // ShowErroredItemsString reads this count, so its change is announced here. It is
                // raised on every set, even when the count stays the same.
                RaisePropertyChanged(nameof(ShowErroredItemsString));
            }
        }

        public string ErroredItemsString
        {
            get => _erroredItemsString;
            set => RaiseAndSetIfChanged(ref _erroredItemsString, value);
        }

        /// <summary>
        /// For example, a count of 3 with a null or empty text gives false, and a count of 0 hides
        /// any text.
        /// </summary>
        public bool ShowErroredItemsString => ErroredItemCount > 0 && !string.IsNullOrEmpty(ErroredItemsString);

        public int RemainingItemCount
        {
            get => _remainingItemCount;
            set => RaiseAndSetIfChanged(ref _remainingItemCount, value);
        }

        public int CanceledItemsCount
        {
            get => _canceledItemsCount;
            set => RaiseAndSetIfChanged(ref _canceledItemsCount, value);
        }

        public long RemainingBytes
        {
            get => _remainingBytes;
            set => RaiseAndSetIfChanged(ref _remainingBytes, value);
        }

        public long CompletedBytes
        {
            get => _completedBytes;
            set => RaiseAndSetIfChanged(ref _completedBytes, value);
        }

        public TransferStatusMessageIcon StatusIcon
        {
            get => _statusIcon;
            set => RaiseAndSetIfChanged(ref _statusIcon, value);
        }
    }
}
