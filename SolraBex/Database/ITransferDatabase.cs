using System;

namespace Amazon.CloudDrive.Database
{
  /// <summary>
  /// Transfer Database used by both the manual upload and manual download database objects
  /// </summary>
  public interface ITransferDatabase
  {
    /// <summary>
    /// Most recent batch start time. In uploads the most recent batch start time to process backup + manual uploads. in downloads
    /// the most recent batch start time
    /// </summary>
    string BatchId { get; set; }

    /// <summary>
    /// Datetime of when the remaining files were last reported.
    /// </summary>
    DateTimeOffset? LastRemainingFilesReported { get; set; }
    /// <summary>
    /// Together with LastBatchCanceled, this lets the UI tell a finished batch from an aborted one.
    /// </summary>
    DateTimeOffset? LastBatchStartDate { get; set; }
    bool LastBatchCanceled { get; set; }
    /// <summary>
    /// Read-only because it is derived from the queue state rather than stored.
    /// </summary>
    bool BatchInProgress { get; }
  }
}
