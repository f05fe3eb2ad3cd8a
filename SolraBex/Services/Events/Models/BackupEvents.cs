/*
 * Two small enums: a customer's pause or resume click, and whether the account is over quota.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.Enumeration;
using Newtonsoft.Json;
using Amazon.CloudDrive.Services.ManualUpload;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public enum CustomerClicked
    {
        Pause,
        Resume
    }

    public enum AccountState
    {
        OverQuota,
        QuotaAvailable
    }
}
