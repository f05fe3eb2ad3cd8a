using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Bus for backup events (BackupEventService).
    /// </summary>
    public interface IBackupEventService : IEventServiceBase<IBackupEvent>
    {
    }
}
