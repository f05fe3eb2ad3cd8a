using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.Enumeration;
using Newtonsoft.Json;
using Amazon.CloudDrive.Services.ManualUpload;

namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Defines common properties for backup events.
    /// </summary>
    public interface IBackupEvent
    {
        /// <summary>
        /// Gets the ID of the schedule associated with the backup event.
        /// </summary>
        string ScheduleId { get; }
    }
}
