/*
 * Wraps one FolderType as a selectable entry. The constructor asks the folder manager once for
 * availability, path, name and icon, and keeps them in get-only properties, so later changes are
 * not picked up. Only Selected can change, and setting it raises a notification through
 * RaiseAndSetIfChanged.
 */
using System;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    /// <summary>
    /// One of the default folders (Pictures, Movies) offered for backup in the first-run window.
    /// </summary>
    public class DefaultFolderViewModel : ReactiveLiteObject
    {
        private bool _selected;

        public DefaultFolderViewModel(IFolderManager folderManager, FolderType folderType)
        {
            if (folderManager == null) throw new ArgumentNullException(nameof(folderManager));

            FolderType = folderType;
            Available = folderManager.IsFolderAvailable(folderType);
            Path = folderManager.GetFolderPath(folderType);
            Name = folderManager.GetFolderName(folderType);
            // The icon is cast with as, so an icon of another type leaves FolderIcon null instead
            // of throwing.
            FolderIcon = folderManager.GetIcon(folderType) as NSImage;
        }

        public FolderType FolderType { get; }

        public bool Available { get; }

        public string Path { get; }

        public string Name { get; }

        public NSImage FolderIcon { get; }

        public bool Selected
        {
            get => _selected;
            set => RaiseAndSetIfChanged(ref _selected, value);
        }
    }
}
