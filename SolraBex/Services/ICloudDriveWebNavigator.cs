/*
 * Navigates to the location selected by a CloudDriveLink value.
 */
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services
{
    public interface ICloudDriveWebNavigator
    {
        void NavigateTo(CloudDriveLink urlType);
    }
}
