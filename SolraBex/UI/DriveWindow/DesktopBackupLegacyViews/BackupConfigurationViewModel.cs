/*
 * Backs the backup configuration view. LoadConfiguration copies flags, mode and item from a
 * BackupConfigurationParams and then works out the cloud path text shown to the user. CloudPath
 * joins a fixed root segment with segments from IBackupPathMapper using " > ". The segments come
 * from an already chosen destination node (SetDestination) or, when none is set, from a suggestion
 * for the local source path (SetLocalPath). Both methods write into the shared BackupItem, so an
 * item must be loaded or assigned before either is called. Header and CloudPath raise change
 * notifications; the flag and mode properties do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public class BackupConfigurationViewModel : ReactiveLiteObject
    {
        readonly IBackupPathMapper _backupPathMapper;
        private ScheduledBackupItem _backupItem;
        private string _cloudPath;
        private string _backupConfigurationHeader;
        /// <summary>
        /// Put in front of every displayed cloud path. For example, mapper segments ["Pictures",
        /// "2020"] show as the root, then " &gt; Pictures &gt; 2020".
        /// </summary>
        private static readonly IEnumerable<string> RootPathSegment = new List<string>() { "Amazon Photos" };
        
        public BackupConfigurationViewModel(IBackupPathMapper backupPathMapper, CloudDrivePickerViewModel cloudDrivePickerViewModel)
        {
            if (backupPathMapper == null) throw new ArgumentNullException(nameof(backupPathMapper));
            if (cloudDrivePickerViewModel == null) throw new ArgumentNullException(nameof(cloudDrivePickerViewModel));
            
            _backupPathMapper = backupPathMapper;
            CloudDrivePickerViewModel = cloudDrivePickerViewModel;
        }
        
        public ScheduledBackupItem BackupItem
        {
            get => _backupItem;
            set => this.RaiseAndSetIfChanged(ref _backupItem, value);
        }

        public string BackupConfigurationHeader
        {
            get => _backupConfigurationHeader;
            private set => this.RaiseAndSetIfChanged(ref _backupConfigurationHeader, value);
        }
        
        public bool CanChangeSource { get; private set; }

        public bool CanChangeDestination { get; private set; }

        public BackupConfigurationMode BackupConfigurationMode { get; private set; }

        public CloudDrivePickerViewModel CloudDrivePickerViewModel { get; }

        public string CloudPath
        {
            get => _cloudPath;
            private set => this.RaiseAndSetIfChanged(ref _cloudPath, value);
        }

        public async Task LoadConfiguration(BackupConfigurationParams bcp)
        {
            if (bcp == null) throw new ArgumentNullException(nameof(bcp));
            
            CanChangeSource = bcp.CanChangeSource;
            CanChangeDestination = bcp.CanChangeDestination;
            BackupItem = bcp.BackupItem;
            BackupConfigurationMode = bcp.BackupConfigurationMode;

            // Fills the header format with the item's name, or an empty string when there is no
            // item or no name.
            BackupConfigurationHeader = string.Format(Strings.clouddrive_desktop_backupconfiguration_header, bcp.BackupItem?.Name ?? string.Empty);
            
            // A stored destination wins over the local path. With both set only SetDestination
            // runs, and SetLocalPath would skip the suggestion anyway once DestinationNodeId is
            // set.
            if(!string.IsNullOrEmpty(BackupItem?.DestinationNodeId))
                await SetDestination(BackupItem.DestinationNodeId).ConfigureAwait(false);
            else if(!string.IsNullOrEmpty(BackupItem?.Path))
                SetLocalPath(BackupItem.Path);
        }
        
        public void SetLocalPath(string localPath)
        {
            if (localPath == null) throw new ArgumentNullException(nameof(localPath));
            
            // Path is stored even when a destination exists. Only the suggested cloud path is
            // skipped then, so the text for a chosen destination stays in place.
            BackupItem.Path = localPath;
            
            if (!string.IsNullOrEmpty(BackupItem.DestinationNodeId))
                return;
            
            var segments = _backupPathMapper.GetSuggestedCloudPathSegmentsForLocalPath(localPath);
            CloudPath =  string.Join(" > ", RootPathSegment.Concat(segments));
            // Recomputes the header from the item's current name, in the same format as
            // LoadConfiguration.
            BackupConfigurationHeader = string.Format(Resources.Strings.clouddrive_desktop_backupconfiguration_header, BackupItem.Name  ?? string.Empty);
        }
        
        public async Task SetDestination([CanBeNull]string destinationNodeId)
        {
            // A null or empty id leaves both the item and CloudPath untouched.
            if (string.IsNullOrEmpty(destinationNodeId))
                return;
            
            BackupItem.DestinationNodeId = destinationNodeId;
            // The type pattern also fails on a null result. When the mapper returns no segments,
            // CloudPath keeps its previous text although DestinationNodeId has already been
            // updated.
            if (await _backupPathMapper.GetCloudPathSegmentsFromNodeId(destinationNodeId).ConfigureAwait(false) is IEnumerable<string> segments)
                CloudPath = string.Join(" > ", RootPathSegment.Concat(segments)) ;
        }
    }
}
