/*
 * Collects the dirty folders from a save and counts how many were switched off or on relative to
 * their baseline.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    public class SelectiveSyncChanges
    {
        private readonly List<FolderTreeItem> _changedFolders;

        public SelectiveSyncChanges()
        {
            _changedFolders = new List<FolderTreeItem>();
        }

        public int SwitchedOffCount { get; private set; }
        public int SwitchedOnCount { get; private set; }

        [NotNull]
        public IEnumerable<FolderTreeItem> ChangedFolders => _changedFolders;

        public void AddChangedFolder([NotNull] FolderTreeItem changedItem)
        {
            if (changedItem == null)
            {
                throw new ArgumentNullException(nameof(changedItem));
            }

            // Clean items are neither listed nor counted.
            if (!changedItem.IsDirty)
            {
                return;
            }

            _changedFolders.Add(changedItem);

            // An item that was selected or partial counts as switched off once its state has the
            // NotSelected flag; one that was only NotSelected counts as switched on once it has
            // Selected or ChildNotSelected. Any other dirty change is listed but not counted.
            if (changedItem.OriginalState.HasFlag(NodeSelectionState.Selected) ||
                changedItem.OriginalState.HasFlag(NodeSelectionState.ChildNotSelected))
            {
                if (changedItem.State.HasFlag(NodeSelectionState.NotSelected))
                {
                    SwitchedOffCount++;
                }
            }
            else if (changedItem.OriginalState.HasFlag(NodeSelectionState.NotSelected))
            {
                if (changedItem.State.HasFlag(NodeSelectionState.Selected) ||
                    changedItem.State.HasFlag(NodeSelectionState.ChildNotSelected))
                {
                    SwitchedOnCount++;
                }
            }
        }
    }
}
