/*
 * Lists the items a walk starts from under a root path, and carries per-item results of such a
 * walk. StandardFileSystemEnumerator accepts any root and looks it up through the file system
 * service. It returns nothing for a missing or ignored root, the root alone for a file, and
 * otherwise the root followed by its direct children that pass the filter. The children are listed
 * lazily, so the disk is read when the caller iterates the result, not when the completed task is
 * returned. WalkedFileSystemObject pairs an item, or just its path, with an optional exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class StandardFileSystemEnumerator : IFileSystemEnumerator
    {
        private readonly IFileSystem _fileSystem;

        private readonly ICustomerSettings _customerSettings;

        private readonly ILogger _logger;

        private readonly IFileSystemFilter _fileSystemFilter;

        public StandardFileSystemEnumerator(IFileSystem fileSystem, ICustomerSettings customerSettings, ILogger logger, IFileSystemFilter fileSystemFilter)
        {
            if (fileSystem == null)
            {
                throw new System.ArgumentNullException("fileSystem", "[NullGuard] fileSystem is null.");
            }

            if (customerSettings == null)
            {
                throw new System.ArgumentNullException("customerSettings", "[NullGuard] customerSettings is null.");
            }

            if (logger == null)
            {
                throw new System.ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            if (fileSystemFilter == null)
            {
                throw new System.ArgumentNullException("fileSystemFilter", "[NullGuard] fileSystemFilter is null.");
            }

            _fileSystem = fileSystem;
            _customerSettings = customerSettings;
            _logger = logger;
            _fileSystemFilter = fileSystemFilter;
        }

        /// <summary>
        /// Accepts every non-null path; no root is rejected here.
        /// </summary>
        public virtual bool CanHandlePath(string rootPath)
        {
            if (rootPath == null)
            {
                throw new System.ArgumentNullException("rootPath", "[NullGuard] rootPath is null.");
            }
            return true;
        }

        public virtual Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath)
        {
            if (rootPath == null)
            {
                throw new System.ArgumentNullException("rootPath", "[NullGuard] rootPath is null.");
            }
            LocalFileSystemObject localFileSystemObject = _fileSystem.GetPath(rootPath);
            // A root the file system service cannot resolve is logged and yields an empty result
            // rather than an error.
            if (localFileSystemObject == null)
            {
                _logger.Warning("Received a null LocalFileSystemObject for: " + rootPath + ".");
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject>> Amazon.CloudDrive.Services.FileSystem.StandardFileSystemEnumerator::GetTopLevelItems(System.String)' is null.");
            }
            // The root goes through the same ignore check as its children, and an ignored root
            // hides its whole top level.
            if (_fileSystemFilter.IsIgnored(localFileSystemObject, false))
            {
                _logger.Warning("File/Folder ignored at: " + rootPath + ".");
                return Task.FromResult(Enumerable.Empty<LocalFileSystemObject>()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject>> Amazon.CloudDrive.Services.FileSystem.StandardFileSystemEnumerator::GetTopLevelItems(System.String)' is null.");
            }
            // Only an unknown type caused by NotFound throws; an unknown type with any other
            // reason falls through and is enumerated like a folder.
            if (localFileSystemObject.TargetType == TargetType.Unknown && localFileSystemObject.UnknownReason == TargetTypeUnknownReason.NotFound)
            {
                throw new FileOrFolderNotFoundAndTypeUnknownException(rootPath);
            }
            // A file root has no children, so the result is just the root.
            if (localFileSystemObject.TargetType == TargetType.File)
            {
                return Task.FromResult(localFileSystemObject.FromSingle()) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject>> Amazon.CloudDrive.Services.FileSystem.StandardFileSystemEnumerator::GetTopLevelItems(System.String)' is null.");
            }
            // The root comes first, then its immediate children. Hidden entries are excluded when
            // the customer setting asks for it, and each child is checked against the ignore
            // rules. Concat and Where are deferred, so both run on iteration and again on every
            // later iteration.
            IEnumerable<LocalFileSystemObject> topLevelItems = localFileSystemObject.FromSingle().Concat(
                _fileSystem.Enumerate(rootPath, SearchOption.TopDirectoryOnly, true, true, _customerSettings.ExcludeHiddenFilesAndFolders, "*")
                    .Where(fso => !_fileSystemFilter.IsIgnored(fso, false)));
            return Task.FromResult(topLevelItems) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Collections.Generic.IEnumerable`1<Amazon.CloudDrive.Services.FileSystem.Model.LocalFileSystemObject>> Amazon.CloudDrive.Services.FileSystem.StandardFileSystemEnumerator::GetTopLevelItems(System.String)' is null.");
        }
    }
    public sealed class WalkedFileSystemObject
    {
        [CanBeNull]
        public IFileSystemObject FileSystemObject { get; }

        [CanBeNull]
        public string FsoPath { get; }

        [CanBeNull]
        public Exception Exception { get; }

        public WalkedFileSystemObject(IFileSystemObject fso = null, string fsoPath = null, Exception exception = null)
        {
            FileSystemObject = fso;
            // The object's own Path takes precedence; the separate path is used only when there is
            // no object or its Path is null.
            string resolvedPath = fso?.Path;
            if (resolvedPath == null)
            {
                resolvedPath = fsoPath;
            }
            FsoPath = resolvedPath;
            Exception = exception;
        }
    }
}
