/*
 * Holds the settings a backup configuration view starts from: the item being configured, whether
 * its source and destination may be changed, an initial path and whether the view creates or
 * edits. The four write-only setters push a value onto the wrapped item only when an item is
 * present and the value differs. With no item they do nothing. Default builds parameters for a
 * given item and picks Edit or Create by whether the item already has a schedule record.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    [ExcludeFromCodeCoverage]
    public class BackupConfigurationParams
    {
        /// <summary>
        /// Rejects null, so the write-only setters below have a target right after construction.
        /// </summary>
        public BackupConfigurationParams(ScheduledBackupItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            
            BackupItem = item;
        }
        
        /// <summary>
        /// Leaves BackupItem null. Every write-only setter below is then a no-op until an item is
        /// assigned.
        /// </summary>
        public BackupConfigurationParams()
        { }
        
        [CanBeNull]
        public ScheduledBackupItem BackupItem { get; set; }

        public bool CanChangeSource { get; set; }

        public bool CanChangeDestination { get; set; }
        
        public string InitialPath { get; set; }
        
        public BackupConfigurationMode BackupConfigurationMode { get; set; }

        /// <summary>
        /// Write-only. Assigning it overwrites the item's filter, so in Default it replaces
        /// whatever filter the item had with Everything.
        /// </summary>
        public ContentFilter DefaultContentFilter
        {
            set
            {
                if (BackupItem != null && BackupItem.ContentFilter != value)
                    BackupItem.ContentFilter = value;
            }
        }

        public BackupItemInterval DefaultBackupItemInterval
        {
            set
            {
                // Only Option is compared, so an interval with the same option but a different
                // Time or Day is not applied. A null current interval differs from any option and
                // gets replaced.
                if (BackupItem != null && BackupItem.Interval?.Option != value.Option)
                    BackupItem.Interval = value;
            }
        }

        public bool DefaultAvoidDuplicates
        {
            set
            {
                if (BackupItem != null && BackupItem.AvoidDuplicates != value)
                    BackupItem.AvoidDuplicates = value;
            }
        }
        
        public bool IsExternal
        {
            set
            {
                if (BackupItem != null)
                    if (BackupItem?.IsExternal != value)
                        BackupItem.IsExternal = value;
            }
        }

        [ExcludeFromCodeCoverage]
        public static BackupConfigurationParams Default(ScheduledBackupItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            
            return new BackupConfigurationParams(item)
            {
                CanChangeSource = string.IsNullOrEmpty(item.ScheduleRecord?.LocalPath),
                CanChangeDestination = true,
                BackupConfigurationMode = item.ScheduleRecord != null
                    ? BackupConfigurationMode.Edit
                    : BackupConfigurationMode.Create,
                DefaultContentFilter = ContentFilter.Everything,
                DefaultBackupItemInterval = new BackupItemInterval { Option = IntervalOption.Immediate },
                DefaultAvoidDuplicates = false
            };
        }
    }
}
