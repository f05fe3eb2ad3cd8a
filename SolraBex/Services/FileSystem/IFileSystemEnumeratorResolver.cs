/*
 * Resolves which enumerator lists the contents of a given folder path.
 */
namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IFileSystemEnumeratorResolver
    {
        IFileSystemEnumerator GetEnumerator(string folderPath);
    }
}
