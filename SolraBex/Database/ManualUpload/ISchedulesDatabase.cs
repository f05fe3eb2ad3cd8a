/*
 * Storage for schedule records: list, save, delete and find by id. It also makes bulk changes to
 * pause state and to external-drive paths and identifiers.
 */
using System.Collections.Generic;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  public interface ISchedulesDatabase
  {
    IEnumerable<IScheduleRecord> GetAllSchedules();
    /// <summary>
    /// updateRecord is passed in by the caller, so the same method serves both first-time saves and
    /// later changes.
    /// </summary>
    bool SaveScheduleRecord(IScheduleRecord record, bool updateRecord);
    bool DeleteScheduleRecord(IScheduleRecord record);
    bool UpdateSchedulePauseState(IScheduleRecord record, bool toPause);
    /// <summary>
    /// Sets one pause state for every stored schedule, unlike UpdateSchedulePauseState, which acts
    /// on a single record.
    /// </summary>
    bool UpdateSchedulesPauseState(bool toPause);
    void UpdateExternalDrivePath(string scheduleId, string oldSchedulePath, string newSchedulePath);
    void UpdateExternalDriveIdentifier(string oldExternalDriveId, string newExternalDriveId);
    void AddExternalDriveIdentifier(IEnumerable<IScheduleRecord> schedules, string externalDriveId);
    IScheduleRecord Find(string scheduleId);
  }
}
