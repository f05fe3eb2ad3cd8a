/*
 * Lists a photo library bundle as the library object followed by its content folders, not its raw
 * entries. A walk therefore descends only into those folders and never into the rest of the
 * bundle. This enumerator is chosen for paths that the photo library service reports as a library.
 * The result is built synchronously and returned as a completed task.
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
    /// A photo library bundle: the library itself and its content folders (Masters, Originals); the rest of the
    /// bundle is the library's own data.
    /// </summary>
    public class PhotoLibraryEnumerator : StandardFileSystemEnumerator
    {
        private readonly IFileSystem _fileSystem;
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly IFileSystemFilter _fileSystemFilter;

        public PhotoLibraryEnumerator(IFileSystem fileSystem, ICustomerSettings customerSettings, ILogger logger,
            IFileSystemFilter fileSystemFilter, IPhotoLibraryService photoLibraryService)
            : base(fileSystem, customerSettings, logger, fileSystemFilter)
        {
            _fileSystem = fileSystem;
            _photoLibraryService = photoLibraryService ?? throw new System.ArgumentNullException(nameof(photoLibraryService));
            _fileSystemFilter = fileSystemFilter;
        }

        public override bool CanHandlePath(string rootPath) => _photoLibraryService.IsPhotoLibraryPath(rootPath);

        public override Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath)
        {
            var library = _fileSystem.GetPath(rootPath);
            // A missing library, or one whose content folders can't be found, gives an empty
            // listing, so nothing below it is walked.
            if (library == null || !_photoLibraryService.TryGetContentsFolder(rootPath, out var contentFolders))
            {
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>());
            }

            // library.FromSingle() leads the sequence, which suits a walker that drops the first
            // item of each non-root listing. The LINQ chain is deferred, so GetPath and the filter
            // run only when the caller enumerates. Content folders missing on disk or filtered out
            // are left out.
            IEnumerable<LocalFileSystemObject> items = library.FromSingle().Concat(contentFolders
                .Select(folder => _fileSystem.GetPath(folder))
                .Where(fso => fso != null && !_fileSystemFilter.IsIgnored(fso, false)));
            return Task.FromResult(items);
        }
    }
}
