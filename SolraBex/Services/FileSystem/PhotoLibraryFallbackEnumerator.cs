/*
 * Lists a folder inside a photo library with the standard enumerator, but returns nothing for
 * paths that the library says to skip. The walk therefore reaches content folders while leaving
 * the library's own data out. It is chosen for any path that the photo library service reports as
 * library content.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    /// A path inside a photo library bundle: listed like a plain folder when it lies in the library's content
    /// folders, otherwise nothing.
    /// </summary>
    public class PhotoLibraryFallbackEnumerator : StandardFileSystemEnumerator
    {
        private readonly IPhotoLibraryService _photoLibraryService;

        public PhotoLibraryFallbackEnumerator(IFileSystem fileSystem, ICustomerSettings customerSettings, ILogger logger,
            IFileSystemFilter fileSystemFilter, IPhotoLibraryService photoLibraryService)
            : base(fileSystem, customerSettings, logger, fileSystemFilter)
        {
            _photoLibraryService = photoLibraryService ?? throw new System.ArgumentNullException(nameof(photoLibraryService));
        }

        public override bool CanHandlePath(string rootPath) => _photoLibraryService.IsPhotoLibraryContent(rootPath, out _);

        public override Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath)
        {
            // The checks run in order because each feeds the next: the first yields the library
            // path, and the second yields the library object that decides skipping. Any failure
            // gives an empty listing, for example a library path that no longer resolves.
            if (!_photoLibraryService.IsPhotoLibraryContent(rootPath, out var libraryPath)
                || !_photoLibraryService.TryGetPhotoLibrary(libraryPath, out var library)
                || library.ShouldSkipDirectoryInPhotoLibrary(rootPath))
            {
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>());
            }

            // Passing every check gives an ordinary folder listing.
            return base.GetTopLevelItems(rootPath);
        }
    }
}
