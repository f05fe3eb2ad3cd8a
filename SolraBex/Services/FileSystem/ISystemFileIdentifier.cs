/*
 * Looks up the system file identifier of a path, given the path's TargetType.
 */
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface ISystemFileIdentifier
    {
        SystemFileIdentifier GetFileIdFromPath(TargetType targetType, string path);
    }
}
