using System.Collections.Generic;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  /// <summary>
  /// Per-schedule index of local paths that have already been queued or uploaded, used to detect
  /// changes between scans.
  /// </summary>
  public interface IAutoSaveDatabase
  {
    /// <summary>
    /// Gets Auto Save records for a specific schedule id
    /// </summary>
    IEnumerable<AutoSaveRecord> GetRecordsForScheduleId(string scheduleId, string childrenOfRelativePath = null);

    /// <summary>
    /// Gets the Auto Save record for a local path and schedule id
    /// </summary>
    [CanBeNull]
    AutoSaveRecord GetAutoSaveRecordByLocalPath(string path, string scheduleId);

    /// <summary>
    /// Saves an AutoSaveRecord 
    /// </summary>
    bool SaveAutoSaveRecord(UploadRecord uploadRecord, AutoSaveRecord autoSaveRecord);

    /// <summary>
    /// Saves list of AutoSaveRecord objects 
    /// </summary>
    int SaveAutoSaveRecords(IEnumerable<UploadRecord> uploadRecords, IEnumerable<AutoSaveRecord> autoSaveRecords);

    /// <summary>
    /// Deletes an AutoSave Record instance from the upload database
    /// </summary>
    bool DeleteAutoSaveRecord(AutoSaveRecord record);

    /// <summary>
    /// Deletes a list of AutoSave Record instances from the upload database
    /// </summary>
    int DeleteAutoSaveRecords(IEnumerable<AutoSaveRecord> records);

    /// <summary>
    /// Gets the records of a directory and its immediate children
    /// </summary>
    /// <param name="scheduleId">Schedule Id</param>
    /// <param name="parentPath">Local Path of the directory</param>
    IReadOnlyCollection<AutoSaveRecord> GetCurrentDirectoryAndImmediateChildrenRecords(string scheduleId, string parentPath);

    /// <summary>
    /// Batch lookup for several local paths within a single schedule.
    /// </summary>
    IReadOnlyCollection<AutoSaveRecord> GetAutoSaveRecordsByPath(IEnumerable<string> paths, string scheduleId);

    /// <summary>
    /// Deletes autio save records for a schedule id
    /// </summary>
    /// <param name="scheduleId">Schedule Id</param>
    /// <returns>Count of autosave records effected</returns>
    int DeleteAutoSaveRecordsForScheduleId(string scheduleId);

    /// <summary>
    /// Deletes AutoSaveRecords from the upload database
    /// </summary>
    /// <param name="currentPath">Local Path of current folder</param>
    /// <param name="schedulePath">Local Path of schedule folder</param>
    /// <param name="scheduledId">Schedule Id</param>
    int DeleteAutoSaveRecordsByLocalPath(string currentPath, string schedulePath, string scheduledId);
  }
}
