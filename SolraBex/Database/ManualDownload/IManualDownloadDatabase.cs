using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;

namespace Amazon.CloudDrive.Database.ManualDownload
{
  /// <summary>
  /// The download queue. Enumerating it yields every DownloadRecord.
  /// </summary>
  public interface IManualDownloadDatabase : IEnumerable<DownloadRecord>, ITransferDatabase
  {
    int ClearCompleted();
    /// <summary>
    /// Used at startup to requeue rows that were left Processing or Completing when the previous
    /// run stopped.
    /// </summary>
    int ResetNonFinalizedToWaiting();
    bool SetProcessing(DownloadRecord record, DateTimeOffset statusChanged);
    bool UpdateStatus(DownloadRecord record, TransferStatus status, DateTimeOffset statusChanged, TransferError errorCode);
    int CancelPendingDownload();
    bool AddDownloadRecord(DownloadRecord record);
    bool ResetToWaiting(DownloadRecord record, DateTimeOffset statusChanged, TransferError errorCode);

    /// <summary>
    /// The default cutOffDate is DateTimeOffset.MinValue, so every record passes the date filter.
    /// </summary>
    IReadOnlyCollection<DownloadRecord> GetAll(
      // Only return records changed prior to this time.
      DateTimeOffset cutOffDate = new DateTimeOffset(), 
      // Only return records matching this status
      TransferStatus? filter = null, 
      // Returns this many records. Defaults to null for all.
      int? count = null,
      // Filters results by records where the retry count is greater than or equal to the max retries
      bool filterRetries = false,
      // Include errors that are known to be retriable
      bool includeRetriableErrors = false);

    /// <summary>
    /// Gets count of the number of records in the transfer database that are queued for processing
    /// after the defined cut off date <see cref="cuttOffDate"/>.
    /// </summary>
    /// <param name="cuttOffDate">The cut off date for changes.</param>
    /// <returns>The count of records waiting to be processed.</returns>
    int GetRemainingFilesAndFoldersCount(DateTimeOffset cuttOffDate = new DateTimeOffset());

    /// <summary>
    /// Provides a set of statistical counters about the count of remaining files and folders as well as the amount of 
    /// bytes remaining to be processed. 
    /// </summary>
    /// <param name="cutOffDate">
    /// the cut off date of transferred changed prior to this date will not be used.
    /// </param>
    /// <returns>Struct: TransferRemainingStats that contains the information requested.</returns>
    TransferRemainingStats GetTransferRemainingStats(DateTimeOffset cutOffDate = new DateTimeOffset());
    /// <summary>
    /// batchDate receives the new batch timestamp, or null when no rows were retried.
    /// </summary>
    int RetryErroredRecords(out DateTimeOffset? batchDate);
    TransferStatsValue GetGlobalStats(DateTimeOffset? cutOffDate = null);
  }
}
