/*
 * Holds one scheduled backup for editing in the window, either loaded from a stored schedule
 * record or started from a bare path. Each setter raises a change notification, and several also
 * keep derived values current: the display name follows the path and the external flag, and three
 * change flags record how the edited destination, content filter and duplicate option differ from
 * the loaded record. FromScheduleRecord sets the record first so those comparisons have a
 * baseline, copies the values through the setters, then clears the flags. Items built from a
 * record own a status view model over the transfer state and dispose both.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
	public sealed class ScheduledBackupItem : ReactiveLiteObject, IBackupItem
	{
		private bool _selected;
		private string _name;
		private string _path;
		private string _destinationNodeId;

		private BackupItemInterval _backupItemInterval;

		private ContentFilter _contentFilter;
		private bool _avoidDuplicates;

		private bool _isExternal;
		/// <summary>
		/// Set only by the record-based constructor and exposed as State; it stays null for items
		/// built from a path.
		/// </summary>
		private readonly IScheduledBackupTransferState _scheduledBackupTransferState;

		/// <summary>
		/// Create <see cref="ScheduledBackupItem"/> from <see cref="IScheduleRecord"/>.
		/// </summary>
		/// <param name="scheduleRecord"><see cref="IScheduleRecord"/>.</param>
		/// <param name="state"><see cref="IScheduledBackupTransferState"/>.</param>
		/// <param name="appStatus"><see cref="IAppStatus"/>.</param>
		public ScheduledBackupItem([NotNull] IScheduleRecord scheduleRecord, [NotNull] IScheduledBackupTransferState state, [NotNull] IAppStatus appStatus)
		{
			if (scheduleRecord == null) throw new ArgumentNullException(nameof(scheduleRecord));
			if (state == null) throw new ArgumentNullException(nameof(state));
			if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));

			_scheduledBackupTransferState = state;
			// The status view model watches the same state object that FromScheduleRecord later
			// refreshes, so both stay in step.
			StatusViewModel = new ScheduledBackupItemStatusViewModel(state, appStatus);

			// Runs last, after the state field is set, so the refresh inside FromScheduleRecord
			// reaches the state.
			FromScheduleRecord(scheduleRecord);
		}

		/// <summary>
		/// Create new instance representing an arbitrary path serving as the basis for a <see cref="IScheduleRecord"/>.
		/// </summary>
		/// <param name="path"><see cref="Path"/></param>
		public ScheduledBackupItem([NotNull] string path)
		{
			if (path == null) throw new ArgumentNullException("path");

			// Going through the setter also derives Name; ScheduleRecord, State and
			// StatusViewModel stay null for this kind of item.
			Path = path;
		}

		/// <inheritdoc cref="IBackupItem.State"/>
		[CanBeNull]
		public IBackupTransferState State => _scheduledBackupTransferState;

		/// <summary>
		/// <see cref="IScheduleRecord"/>.
		/// </summary>
		[CanBeNull]
		public IScheduleRecord ScheduleRecord { get; private set; }

		/// <inheritdoc cref="IBackupItem.Name"/>
		public string Name
		{
			get
			{
				return _name;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _name, value);
			}
		}

		/// <inheritdoc cref="IBackupItem.Selected"/>
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _selected, value);
			}
		}

		/// <inheritdoc cref="IBackupItem.ScheduleId"/>
		[CanBeNull]
		public string ScheduleId => ScheduleRecord?.ScheduleId;

		/// <inheritdoc cref="IBackupItem.StatusViewModel"/>
		public BackupItemStatusViewModel StatusViewModel { get; }

		/// <inheritdoc cref="IBackupItem.IsScheduledBackup"/>
		public bool IsScheduledBackup => true;

		/// <inheritdoc cref="IScheduleRecord.LocalPath"/>
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _path, value);
				// The name also depends on IsExternal, so the IsExternal setter recomputes it too.
				Name = this.GetNameFromPath();
			}
		}

		/// <inheritdoc cref="IScheduleRecord.DestinationNodeId"/>
		public string DestinationNodeId
		{
			get
			{
				return _destinationNodeId;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _destinationNodeId, value);
				// True only when the record has a non-null destination that differs from the new
				// value; with record "A", setting "B" gives true and setting "A" again gives
				// false.
				BackupDestinationChanged = ScheduleRecord?.DestinationNodeId != null && ScheduleRecord.DestinationNodeId != _destinationNodeId;
			}
		}

		/// <inheritdoc cref="IScheduleRecord.Interval"/>
		public BackupItemInterval Interval
		{
			get
			{
				return _backupItemInterval;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _backupItemInterval, value);
			}
		}

		/// <inheritdoc cref="IScheduleRecord.ContentFilter"/>
		public ContentFilter ContentFilter
		{
			get
			{
				return _contentFilter;
			}
			set
			{
				// The field is set first, so the AvoidDuplicates setter below reads the new
				// filter.
				this.RaiseAndSetIfChanged(ref _contentFilter, value);

				// Invalidate when the scope is increased
				if (value < ScheduleRecord?.ContentFilter)
					ContentFilterScopeChanged = true;

				// Disable duplicate omission when backing up "everything"
				if (value == ContentFilter.Everything)
					AvoidDuplicates = false;
			}
		}

		/// <inheritdoc cref="IScheduleRecord.DeduplicateOptions"/>
		public bool AvoidDuplicates
		{
			get
			{
				return _avoidDuplicates;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _avoidDuplicates, value);
				// True when a record exists, the filter is not Everything, and the value differs
				// from the stored option; with a stored PhotosAndVideos, setting false gives true.
				// Forcing false under Everything therefore always leaves this flag false.
				AvoidDuplicatesChanged = ScheduleRecord != null &&
				                         ContentFilter != ContentFilter.Everything &&
				                         value != (ScheduleRecord.DeduplicateOptions == DeduplicateOptions.PhotosAndVideos);
			}
		}

		/// <inheritdoc cref="IScheduleRecord.DriveIdentifier"/>
		public bool IsExternal
		{
			get
			{
				return _isExternal;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isExternal, value);
				Name = this.GetNameFromPath();
			}
		}

		/// <inheritdoc cref="IBackupItem.BackupDestinationChanged"/>
		public bool BackupDestinationChanged { get; set; }

		/// <inheritdoc cref="IBackupItem.ContentFilterScopeChanged"/>
		public bool ContentFilterScopeChanged { get; set; }

		/// <inheritdoc cref="IBackupItem.AvoidDuplicatesChanged"/>
		public bool AvoidDuplicatesChanged { get; set; }

		/// <inheritdoc cref="IBackupItem.FromScheduleRecord"/>
		public void FromScheduleRecord([NotNull] IScheduleRecord record)
		{
			if (record == null) throw new ArgumentNullException(nameof(record));

			ScheduleRecord = record;
			// Path is set before IsExternal, so the IsExternal setter below recomputes Name with
			// the correct flag.
			Path = record.LocalPath;
			DestinationNodeId = record.DestinationNodeId;
			ContentFilter = record.ContentFilter;
			AvoidDuplicates = (record.DeduplicateOptions == DeduplicateOptions.PhotosAndVideos);

			Interval = new BackupItemInterval(record);
			Interval.SetContext(record);

			// A non-blank drive identifier marks the schedule as being on an external drive.
			IsExternal = !string.IsNullOrWhiteSpace(record.DriveIdentifier);

			// Explicitly refresh state to keep both state sources in sync
			_scheduledBackupTransferState?.RefreshState(record, Services.Schedules.ScanRequestState.NotRequested);

			// The flags are cleared last because the setters above may have set them while
			// comparing against the record.
			AvoidDuplicatesChanged = false;
			BackupDestinationChanged = false;
			ContentFilterScopeChanged = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Items built from a path have no view model, state or interval, hence the
				// null-conditional calls.
				StatusViewModel?.Dispose();
				((IDisposable)State)?.Dispose();
				Interval?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
