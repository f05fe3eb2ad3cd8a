/*
 * Base for transfer-database events, holding the source database. The upload and download change
 * events pass their source through here.
 */
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class TransferDatabaseRequerySuggestedEvent : ICloudDriveEvent
    {
        public TransferDatabaseRequerySuggestedEvent(ITransferDatabase source)
        {
            Source = source;
        }

        public ITransferDatabase Source { get; }
    }
}
