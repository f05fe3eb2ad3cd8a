/*
 * Describes a stored record that also exposes schedule, parent and relative paths plus a system
 * file identifier.
 */
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Database
{
    public interface IAutoSaveRecord : IRecord
    {
        string SchedulePath { get; }
        string ParentPath { get; }
        string RelativePath { get; }
        string RelativeParentPath { get; }
        SystemFileIdentifier SystemFileIdentifier { get; }
    }
}
