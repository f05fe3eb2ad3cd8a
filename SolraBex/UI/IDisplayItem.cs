/*
 * Describes one transfer entry as the interface shows it: its target, transfer and user status,
 * error, names, size, progress and dates. It inherits INotifyPropertyChanged so views can bind to
 * these values, and IDisposable so an owner can release the item.
 */
using System.ComponentModel;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.UI
{
    public interface IDisplayItem : System.IDisposable, INotifyPropertyChanged
    {
        TargetType TargetType { get; }

        TransferStatus Status { get; }

        UserStatus UserStatus { get; }

        TransferError ErrorCode { get; }

        string FriendlyName { get; }

        string FullPath { get; }

        string StatusToolTip { get; }

        string StatusString { get; }

        string DisplayStatusString { get; }

        long SizeBytes { get; }

        bool CanViewItem { get; }

        bool ShowLastModifiedDate { get; }

        double Progress { get; }

        long Id { get; }

        System.DateTimeOffset LastModifiedDate { get; }

        /// <summary>
        /// SortDate is a separate member from LastModifiedDate, so ordering need not follow the
        /// displayed modification date.
        /// </summary>
        System.DateTimeOffset SortDate { get; }

        CloudDriveLink GetWebLink();

        void SubscribeForProgress(FileTransferProgressEvent progress);
    }
}
