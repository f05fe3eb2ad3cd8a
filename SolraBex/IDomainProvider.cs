/*
 * Extends the auth domain provider with building a link string from CloudDriveLink.
 */
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive
{
    public interface IDomainProvider : Amazon.Auth.Map.IDomainProvider
    {
        string BuildLink(CloudDriveLink link);
    }
}
