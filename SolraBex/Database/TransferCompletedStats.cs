using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Database
{
    /// <summary>
    /// Count and size of completed transfers. Bytes is a long because totals can pass the int
    /// range.
    /// </summary>
    [ExcludeFromCodeCoverage] // There is no logic in this class
    public class TransferCompletedStats
    {
        public int TransferCompletedCount { get; set; }
        public long TransferCompletedBytes { get; set; }
    }
}
