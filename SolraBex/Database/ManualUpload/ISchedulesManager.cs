/*
 * Higher-level schedule operations with richer inputs than ISchedulesDatabase. It can save a
 * schedule with an error code, list schedules through optional filters, and apply drive changes
 * described by DriveDetails. It can also tag schedules under a starting path and look up a
 * schedule by id or local path.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  public interface ISchedulesManager
  {
    /// <summary>
    /// error defaults to ScheduleError.None, the member whose Description is an empty string.
    /// </summary>
    bool SaveScheduleRecord(IScheduleRecord record, ScheduleError error = ScheduleError.None);
    bool DeleteScheduleRecord(IScheduleRecord record);
    /// <summary>
    /// Every filter parameter defaults to null, so a call with no arguments sets no filter.
    /// </summary>
    IEnumerable<IScheduleRecord> ListSchedules(bool? isPaused = null, string driveIdentifier = null, int? count = null, DateTimeOffset? maxLastQuickScanTime = null, DateTimeOffset? maxLastDeepScanTime = null, string pathBeginning = null, bool? skipNonRetriableErrors = null);
    void UpdateSchedulePauseState(IScheduleRecord record, bool pause);
    bool UpdateSchedulesPauseState(bool pause);
    void UpdateExternalDrivePath(IScheduleRecord scheduleRecord, DriveDetails driveDetails);
    void UpdateExternalDriveIdentifier(string oldExternalDriveId, string newExternalDriveId);
    /// <summary>
    /// Tags the schedules whose local path is startingPath or lies under it with the drive id.
    /// </summary>
    void AddExternalDriveIdentifier(string externalDriveId, string startingPath);
    IScheduleRecord GetScheduleRecordById(string scheduleId);
    IScheduleRecord GetScheduleRecordByPath(string localPath);
  }
}
