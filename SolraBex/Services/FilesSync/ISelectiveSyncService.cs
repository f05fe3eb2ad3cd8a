/*
 * Decides which cloud nodes and local records are selected for sync, and updates those selections.
 * The node methods are async, while the record and path checks are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.Stats;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Autofac;
using Serilog;
using Node = Amazon.CloudDrive.Services.CloudDrive.Model.Node;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Bit flags that can combine; for example, Selected | ChildNotSelected = 2 | 4 = 6. Test with
    /// HasFlag rather than ==.
    /// </summary>
    [Flags]
    public enum NodeSelectionState
    {
        NotSelected = 1 << 0,
        Selected = 1 << 1,

        ChildNotSelected = 1 << 2
    }

    public interface ISelectiveSyncService
    {
        [Obsolete("Should use IsRecordSelected - only use if you are really sure")]
        bool IsLocalPathSelected(string path);
        bool IsRecordSelected(FilesSyncRecord record);
        /// Node API /////
        Task<bool> IsNodeSelected(Node node);
        Task<NodeSelectionState> GetNodeSelectionState(Node node);
        /// <summary>
        /// reason is optional and null by default. UpdateNodes takes one selected value and one
        /// reason for the whole list.
        /// </summary>
        Task<bool> UpdateNode(Node node, bool selected, ExcludedFolderReason? reason = null);
        Task<bool> UpdateNodes(List<Node> nodes, bool selected, ExcludedFolderReason? reason = null);
        /// <summary>
        /// Shares its name with IFilesSyncDatabase.ExcludeCloudFoldersInRoot, but takes no
        /// ICloudDriveDatabase argument.
        /// </summary>
        void ExcludeCloudFoldersInRoot();
        /// END Node API /////

        List<SelectiveSyncNode> GetNodeSelectionSettings();
    }
}
