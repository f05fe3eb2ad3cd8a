/*
 * Specialises IAsyncWindowService with DriveDetails for the auto-connect window, and declares no
 * members of its own.
 */
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.UI.AutoConnectWindow
{
    public interface IAutoConnectWindowService : IAsyncWindowService<DriveDetails>
    {
    }
}
