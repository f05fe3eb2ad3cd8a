/*
 * Defines a desktop backup entry with its name, schedule id, status view model, selection flag and
 * transfer state. It also supports change notification and disposal.
 */
using System;
using System.ComponentModel;
using Amazon.CloudDrive.Infrastructure.State.Transfer;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    /// <summary>
    /// Normal is 0, so it is the default alert level.
    /// </summary>
    public enum BackupStatusAlertLevel
    {
        Normal,
        Info,
        Warning,
        Error,
        Success
    }

    public interface IBackupItem : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        string Name { get; }

        /// <summary>
        ///     For Id
        /// </summary>
        string ScheduleId { get; }

        /// <summary> Status relating to the current operation </summary>
        BackupItemStatusViewModel StatusViewModel { get; }

        /// <summary>
        /// Selected is the only settable member, so views can toggle it.
        /// </summary>
        bool Selected { get; set; }

        bool IsScheduledBackup { get; }

        IBackupTransferState State { get; }
    }
}
