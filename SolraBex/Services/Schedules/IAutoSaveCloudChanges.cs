/*
 * Returns the auto-save records for the schedule whose id is given.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.Schedules
{
    public interface IAutoSaveCloudChanges
    {
        List<AutoSaveRecord> GetCloudChanges(string scheduleId);
    }
}
