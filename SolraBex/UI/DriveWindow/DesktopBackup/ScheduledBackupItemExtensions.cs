using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
	/// <summary>
	/// Conversions between a backup item and its schedule record, and its display name.
	/// </summary>
	public static class ScheduledBackupItemExtensions
	{
		/// <summary>
		/// Convert a <see cref="ScheduledBackupItem"/> to its <see cref="IScheduleRecord"/> representation.
		/// </summary>
		/// <param name="item"><see cref="ScheduledBackupItem"/>.</param>
		/// <returns><see cref="IScheduleRecord"/>.</returns>
		[NotNull]
		public static IScheduleRecord ToScheduleRecord([NotNull] this ScheduledBackupItem item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));

			// re-use existing record if possible, updating the same to allow sharing an object reference
			var originalSchedule = item.ScheduleRecord ?? new ScheduleRecord();
			// Both the existing record and a new ScheduleRecord must implement
			// IMutableScheduleRecord, or this cast throws InvalidCastException.
			var updatedSchedule = (IMutableScheduleRecord)originalSchedule;

			updatedSchedule.LocalPath = item.Path;
			updatedSchedule.DestinationNodeId = item.DestinationNodeId;
			updatedSchedule.ContentFilter = item.ContentFilter;
			updatedSchedule.DeduplicateOptions = ((item.ContentFilter == ContentFilter.Everything) // omit duplicates isn't valid with "everything"
				? DeduplicateOptions.None
				: (item.AvoidDuplicates
					? DeduplicateOptions.PhotosAndVideos
					: DeduplicateOptions.None));
			// A null expression from the interval leaves the stored interval null.
			updatedSchedule.Interval = item.Interval.ConvertToIntervalExpression()?.ToString();

			// The item's own record is modified in place, so holders of that reference see the new
			// values at once.
			return originalSchedule;
		}

		/// <summary>
		/// Get an appropriate name for a <see cref="ScheduledBackupItem"/> from its <see cref="IScheduleRecord.LocalPath"/>.
		/// </summary>
		/// <param name="item"><see cref="ScheduledBackupItem"/>.</param>
		/// <returns>Name-string.</returns>
		[NotNull]
		public static string GetNameFromPath([NotNull] this ScheduledBackupItem item)
		{
			if (item == null) throw new ArgumentNullException(nameof(item));

			// Without a registered file system service the name is empty rather than an exception.
			var fileSystem = Locator.Current.GetService<IFileSystem>();
			if (fileSystem == null) return string.Empty;

			// Non-external items, and external paths below the drive root, use the last path
			// segment; only an external drive root is named from drive details.
			if (!item.IsExternal || fileSystem.GetPathRoot(item.Path) != item.Path)
				return item.Path.GetFileName();

			var driveDetails = fileSystem.GetDriveDetails(item.Path);
			if (driveDetails == null) return string.Empty;

			// Friendly name takes precedence; the volume label is the fallback.
			return driveDetails.FriendlyName ?? driveDetails.VolumeLabel;
		}
	}
}
