/*
 * Answers path questions about photo libraries. Each Try method returns a bool, and its out value
 * may be null.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services
{
    public interface IPhotoLibraryService
    {
        bool IsPhotoLibraryPath(string path);
        bool IsPhotoLibraryContent(string path, [CanBeNull] out string photoLibraryPath);
        bool TryGetPhotoLibrary(string path, [CanBeNull] out IPhotoLibrary photoLibrary);
        bool TryGetContentsFolder(string photoLibraryPath, [CanBeNull] out string[] contentsFolders);
    }
}
