using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Database
{
    /// <summary>
    /// Count and size of transfers still left. Bytes is a long because totals can pass the int
    /// range.
    /// </summary>
    [ExcludeFromCodeCoverage] // There is no logic in this class
    public class TransferRemainingStats
    {
        public int TransferRemainingCount { get; set; }
        public long TransferRemainingBytes { get; set; }
    }
}
