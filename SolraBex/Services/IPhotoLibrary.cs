/*
 * A photo library's root path, its type, and a per-directory skip check.
 */
namespace Amazon.CloudDrive.Services
{
    public interface IPhotoLibrary
    {
        string Path { get; }
        PhotoLibraryType Type { get; }
        bool ShouldSkipDirectoryInPhotoLibrary(string fullPath);
    }
}
