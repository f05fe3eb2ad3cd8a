/*
 * Lists the failed uploads for one backup schedule in a window, building on the list handling that
 * TransferItemsViewModel provides. When no schedule matches _scheduleId, the title falls back to
 * the one-time backup name. The per-record commands take a record id, apply a database action or
 * an auto-fix to that upload record, then reload. GetRecords supplies the query scoped to
 * _scheduleId. WireEvents reloads the list on retry intents, late upload status changes,
 * clear-completed intents and scan-now intents for this schedule, and Dispose releases those
 * subscriptions through _scope. AutoFixErrorHelper maps the transfer errors that auto-fix handles
 * to the call-to-action text shown for each.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab
{
    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Database.ManualUpload;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Infrastructure;
    using Amazon.CloudDrive.Resources;
    using Amazon.CloudDrive.Services;
    using Amazon.CloudDrive.Services.AutoFixError;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.Events.Models;
    using Amazon.CloudDrive.Services.ManualUpload;
    using Amazon.CloudDrive.Services.MultipartUpload;
    using Amazon.CloudDrive.UI.Commands;
    using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
    using Amazon.CloudDrive.UI.Intents;

    using JetBrains.Annotations;

    using Serilog.Events;

    using Splat;

    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows.Input;

    public class ErrorWindowViewModel : TransferItemsViewModel
    {
        private readonly IManualUploadDatabase _db;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly IAutoFixErrorService _autoFixErrorService;
        private readonly ISchedulesManager _schedulesManager;
        private readonly string _scheduleId;
        /// <summary>
        /// Holds the subscriptions made in WireEvents; it is disposed before the base class so no
        /// reload runs against a disposed base.
        /// </summary>
        private readonly CompositeDisposable _scope;
        private string _title;

        public ErrorWindowViewModel(IManualUploadDatabase db, IObservable<ICloudDriveEvent> events, IObservable<IPerformanceEvent> performanceEvents,
            IObservable<ITransferEvent> transferEvents, ISchedulers schedulers, IBindingOperations bindingOperations, IEventService eventService,
            ISchedulesManager schedulesManager, IAutoFixErrorService autoFixErrorService, IPartCoordinator partCoordinator, string scheduleId)
            : base(db, events, performanceEvents, schedulers, bindingOperations, eventService, partCoordinator)
        {
            _db = db;
            _events = events;
            _transferEvents = transferEvents ?? throw new ArgumentNullException(nameof(transferEvents));
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _autoFixErrorService = autoFixErrorService ?? throw new ArgumentNullException(nameof(autoFixErrorService));
            _scheduleId = scheduleId;
            _scope = new CompositeDisposable();
            // Retry-all changes no records here; it only publishes an intent carrying this
            // window's schedule id.
            RetryErroredUploadsCommand = new DelegateCommand(_ => EventService.Publish(new RetryErroredUploadsIntent(_scheduleId)));
            // The command parameter is unboxed to long, so the binding must pass a long record id;
            // any other type throws InvalidCastException, and null throws NullReferenceException.
            RetryErroredRecordCommand = new DelegateCommand(id => RunDbCommand((long)id, _db.RetryErroredRecord));
            DismissRecordCommand = new DelegateCommand(id => RunDbCommand((long)id, _db.SkipUploadRecord));
            // Adapts TryFixError to the RunDbCommand signature: the timestamp is ignored and the
            // bool becomes 1 or 0. That result is discarded, so the list reloads whether or not
            // the fix succeeded.
            FixErrorCommand = new DelegateCommand(id => RunDbCommand((long)id, (record, _) => _autoFixErrorService.TryFixError(record) ? 1 : 0));
            Title = CreateTitle();
            TransferItemsLoadSuspended = false;
            // Setting the filter loads the failed uploads.
            SelectedFilter = TransferItemFilter.Failed;
            WireEvents();
        }

        /// <summary>
        /// Looks up the upload record by id and does nothing, not even a reload, when the id no
        /// longer exists. Otherwise it passes the record and the current local time to the action,
        /// then reloads regardless of what the action returns.
        /// </summary>
        private void RunDbCommand(long uploadId, Func<UploadRecord, DateTimeOffset, int> dbFunction)
        {
            var uploadRecord = _db.GetUploadRecordById(uploadId);

            if(uploadRecord == null)
            {
                return;
            }

            dbFunction(uploadRecord, DateTimeOffset.Now);
            ReloadData();
        }

        private void WireEvents()
        {
            // Three sources are merged into one reload trigger. Retry intents reload at once.
            // Upload status events at Completing or later, compared by the enum's integer value,
            // are throttled to 2 seconds, so a burst of finishing uploads causes one reload after
            // 2 quiet seconds. Clear-completed intents are throttled to 5 seconds.
            _events.OfType<RetryErroredUploadsIntent>().ToUnit()
                .Merge(_transferEvents.OfType<UploadStatusEvent>().Where(e => (int)e.Status >= (int)TransferStatus.Completing).Throttle(TimeSpan.FromSeconds(2)).ToUnit()
                .Merge(_events.OfType<ClearCompletedUploadsIntent>().Throttle(TimeSpan.FromSeconds(5)).ToUnit())).Subscribe(_ => ReloadData()).WithScope(_scope);
            
            // Scan-now intents for other schedules are ignored; those for this schedule are
            // throttled like status events.
            _events.OfType<ScanAndUploadNowScheduleIntent>().Where(intent => intent.Item.ScheduleId == _scheduleId)
                .Throttle(TimeSpan.FromSeconds(2))
                .Subscribe(_ => ReloadData())
                .WithScope(_scope);
        }

        public string Title
        {
            get => _title;
            set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public ICommand RetryErroredUploadsCommand { get; }
        public ICommand RetryErroredRecordCommand { get; }
        public ICommand DismissRecordCommand { get; }
        public ICommand FixErrorCommand { get; }

        public void ReloadData()
        {
            UpdateDatabase();
        }

        /// <summary>
        /// Starts from the one-time backup title and replaces it with the schedule's name only when
        /// _scheduleId is non-empty and the schedule record is found. A null, empty or unknown id
        /// therefore yields the one-time title, and either name is placed into the window title
        /// format.
        /// </summary>
        private string CreateTitle()
        {
            var title = Strings.clouddrive_desktop_backup_onetimebackupitem_title;
            IScheduleRecord scheduleRecord = null;

            if (!string.IsNullOrEmpty(_scheduleId))
            {
                scheduleRecord = _schedulesManager.GetScheduleRecordById(_scheduleId);
            }

            if (scheduleRecord != null)
            {
                // The name comes from a ScheduledBackupItem filled from the record, not from the
                // record itself.
                var schedule = new ScheduledBackupItem(scheduleRecord.LocalPath);
                schedule.FromScheduleRecord(scheduleRecord);
                title = schedule.Name;
            }

            return string.Format(Strings.clouddrive_desktop_errorwindow_titleformat, title);
        }

        /// <summary>
        /// The window offers no view link, and ViewItem below ignores the item.
        /// </summary>
        public override string ViewLinkText => string.Empty;

        public override void ViewItem([CanBeNull] IDisplayItem item)
        {
            // NO OP.
        }

        public override ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Backup;
        /// <summary>
        /// Wraps each record as an UploadItem; a null record throws ArgumentNullException.
        /// </summary>
        public override TransferItem GetTransferItem(ITransferRecord transferRecord)
        {
            if(transferRecord == null)
            {
                throw new ArgumentNullException("transferRecord", "[NullGuard] transferRecord is null.");
            }
            return new UploadItem(transferRecord) ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(Amazon)}.{nameof(CloudDrive)}.{nameof(UI)}.{nameof(TransferItem)} {nameof(Amazon)}.{nameof(CloudDrive)}.{nameof(UI)}.{nameof(DriveWindow)}.{nameof(DriveBackupTab)}.{nameof(ErrorWindowViewModel)}::{nameof(GetTransferItem)}({nameof(Amazon)}.{nameof(CloudDrive)}.{nameof(Database)}.{nameof(ITransferRecord)})' is null.");
        }

        protected override IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = default(TransferStatus?))
        {
            // Passes the filter through and restricts the query to this window's schedule id and
            // to TargetType.File; the other positional arguments are fixed.
            return _db.GetAll(
                    default(DateTimeOffset),
                    filter,
                    null,
                    null,
                    false,
                    false,
                    true,
                    _scheduleId,
                    null,
                    null,
                    null,
                    true,
                    true,
                    TargetType.File);
        }

        /// <summary>
        /// Subscriptions are released first, so no event can trigger ReloadData while the base
        /// class tears down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _scope.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Helper class for the UI related to autofixing transfer errors in backup
    /// </summary>
    public static class AutoFixErrorHelper
    {
        /// <summary>
        /// Dictionary mapping fixable transfer errors to the UI text displayed in the error window, to inform the user about how the fix will occur
        /// </summary>
        public static readonly IDictionary<TransferError, string> FixableErrors = new Dictionary<TransferError, string>()
        {
            { TransferError.CloudDriveOverQuota,                   Strings.clouddrive_desktop_errorwindow_overquotaerrorcta },
            { TransferError.FileNotFound,                          Strings.clouddrive_desktop_errorwindow_notfounderrorcta  },
            { TransferError.FolderNotFound,                        Strings.clouddrive_desktop_errorwindow_notfounderrorcta  }
        };

        /// <summary>
        /// Returns whether or not an error is fixable in backup
        /// </summary>
        /// <param name="error">TransferError</param>
        /// <returns>boolean</returns>
        public static bool IsAutoFixable(TransferError error) => FixableErrors.ContainsKey(error);
    }
}
