/*
 * Describes an upload schedule in two forms. The read-only form holds scan times, filters, error
 * state and a cancellation token. The mutable form adds setters for most of those values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  /// <summary>
  /// Uses new to redeclare every property except CreatedDate with a setter. Code that holds only an
  /// IScheduleRecord still reaches the getter-only members.
  /// </summary>
  public interface IMutableScheduleRecord : IScheduleRecord
  {
    new string ScheduleId { get; set; }
    new string LocalPath { get; set; }
    new string DestinationNodeId { get; set; }
    new string DriveIdentifier { get; set; }
    new string Interval { get; set; }
    new bool IsPaused { get; set; }
    new DateTimeOffset LastDeepScanTime { get; set; }
    new DateTimeOffset LastScanTime { get; set; }
    new ContentFilter ContentFilter { get; set; }
    new ScheduleError ErrorCode { get; set; }
    new DeduplicateOptions DeduplicateOptions { get; set; }
  }

  public interface IScheduleRecord
  {
    string ScheduleId { get; }
    string LocalPath { get; }
    string DestinationNodeId { get; }
    string DriveIdentifier { get; }
    string Interval { get; }
    bool IsPaused { get; }
    DateTimeOffset CreatedDate { get; }
    DateTimeOffset LastScanTime { get; }
    DateTimeOffset LastDeepScanTime { get; }
    ContentFilter ContentFilter { get; }
    ScheduleError ErrorCode { get; }
    DeduplicateOptions DeduplicateOptions { get; }

    /// <summary>
    /// Token works with RequestCancellation and ResetCancellation. Work that watches the token can
    /// be stopped, and the record can be made ready to use again after a reset.
    /// </summary>
    CancellationToken Token { get; }
    void RequestCancellation();
    void ResetCancellation();
    /// <summary>
    /// Takes an IBackupPathMapper and returns a Task, so loading the destination node runs
    /// asynchronously.
    /// </summary>
    Task LoadDestinationNode(IBackupPathMapper backupPathMapper);
  }
}
