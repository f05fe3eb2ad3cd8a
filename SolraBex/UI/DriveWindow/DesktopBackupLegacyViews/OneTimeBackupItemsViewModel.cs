/*
 * Lists one-time uploads in the transfer items view, building on TransferItemsViewModel and
 * keeping records to the "ManualUpload" schedule id. The constructor wires three reactive
 * subscriptions held in one CompositeDisposable. Upload status events update items, deleted-record
 * events remove them, and a merged stream of retry, requery and finished-upload events re-raises
 * ErrorCount and ErrorBannerMessage. The first two streams drop events while
 * TransferItemsLoadSuspended is true; LoadOneTimeBackups clears that flag after reloading from the
 * database. Dispose ends the subscriptions before the base class is disposed.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Resources;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public class OneTimeBackupItemsViewModel : TransferItemsViewModel
    {
        private readonly IManualUploadDatabase _db;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IObservable<ITransferEvent> _transferEvents;
        private readonly ISchedulers _schedulers;

        /// <summary>
        /// Owns every subscription made in WireEvents and is disposed before the base class.
        /// </summary>
        private readonly CompositeDisposable _scope;

        public ICommand ShowBackupErrorWindowCommand { get; }

        public ICommand AddSkippedRecordToQueueCommand { get; }

        public OneTimeBackupItemsViewModel(IManualUploadDatabase db, IObservable<ICloudDriveEvent> events, IObservable<ITransferEvent> transferEvents,
            IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers, IBindingOperations bindingOperations,
            IEventService eventService, IPartCoordinator partCoordinator)
            : base(db, events, performanceEvents, schedulers, bindingOperations, eventService, partCoordinator)
        {
            _db = db;
            _events = events;
            _transferEvents = transferEvents ?? throw new ArgumentNullException(nameof(transferEvents));
            _schedulers = schedulers;
            _scope = new CompositeDisposable();
            // Publishes the error window intent with the same schedule id that filters records and
            // events here.
            ShowBackupErrorWindowCommand = new DelegateCommand(_ => EventService.Publish(new ShowBackupErrorWindowIntent("ManualUpload")));
            // The command parameter must be a boxed long upload id; any other type fails the cast
            // when the command runs.
            AddSkippedRecordToQueueCommand = new DelegateCommand(id => AddSkippedRecordsToQueue((long)id));
            // Subscriptions start in the constructor, so events flow as soon as the instance
            // exists. The first two streams still drop them while loading is suspended.
            WireEvents();
        }

        /// <summary>
        /// The status and deletion handlers run on the task pool scheduler. The banner handler has
        /// no ObserveOn, so it runs on whichever thread publishes the event. Status events whose
        /// RetryReason is DeferredUploads are not applied to items.
        /// </summary>
        private void WireEvents()
        {    
            // Listen for progress, speed, and state changes to active uploads
            _transferEvents.OfType<UploadStatusEvent>()
                .Where(_ => !TransferItemsLoadSuspended)
                .Where(t => t.ScheduleId == "ManualUpload")
                .Where(t => t.RetryReason != RetryReason.DeferredUploads)
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(ApplyUpdate)
                .WithScope(_scope);

            // Remove records for uploads that have been deleted
            _events.OfType<DeletedUploadRecordsEvent>()
                .Where(_ => !TransferItemsLoadSuspended)
                .Where(t => t.ScheduleId == "ManualUpload")
                .ObserveOn(_schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    // Removes the items whose record ids the event lists.
                    RemoveItems(e.Ids);
                })
                .WithScope(_scope);

            // Refresh the error banner when one-time backups have their status changed to failure or from retries.
            _events.OfType<RetryErroredUploadsIntent>()
                .ToUnit()
                .Merge(_events.OfType<TransferDatabaseRequerySuggestedEvent>().ToUnit())
                .Merge(_transferEvents.OfType<UploadStatusEvent>().Where(e => e.Status >= TransferStatus.Completed).ToUnit())
                .Subscribe(_ =>
                {
                    // This stream is not gated by TransferItemsLoadSuspended and has no schedule
                    // id filter. Any upload reaching a status at or above Completed refreshes the
                    // banner, whatever its schedule.
                    RaisePropertyChanged(nameof(ErrorCount));
                    RaisePropertyChanged(nameof(ErrorBannerMessage));
                })
                .WithScope(_scope);
        }

        private void AddSkippedRecordsToQueue(long uploadId)
        {
            // Unknown ids are ignored. Otherwise a business metric of one is logged before the
            // record is reset to waiting with the current time.
            var record = _db.GetUploadRecordById(uploadId);
            if (record == null)
                return;

            App.AddBusinessMetric(BusinessMetrics.ReAddSkippedRecordsToQueue, 1, level: LogEventLevel.Information);
            _db.ResetSkippedUploadRecordToWaiting(record, DateTimeOffset.Now);
        }

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            _scope.Dispose();
            base.Dispose(disposing);
        }

        public override void ViewItem(IDisplayItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // Opens the item through its web link by publishing an intent.
            EventService.Publish(new LaunchCloudDriveLinkIntent(item.GetWebLink()));
        }

        public void LoadOneTimeBackups()
        {
            // Reloads from the database before lifting the suspension, so the status and deletion
            // events that follow act on the fresh item set.
            UpdateDatabase();
            TransferItemsLoadSuspended = false;
        }

        public int ErrorCount
        {
            get
            {
                if (TransferItems == null)
                    return 0;

                // Counts only file items whose status maps to the Failed filter, holding
                // _itemsLock while TransferItems is enumerated.
                lock (_itemsLock)
                {
                    return TransferItems
                        .Count(item => item.TargetType == TargetType.File && StatusUiToTransferDatabaseMappings.Includes(TransferItemFilter.Failed, item.Status));
                }
            }
        }

        public string ErrorBannerMessage
        {
            get
            {
                // Zero and one errors both use the singular message; two or more use the plural.
                return ErrorCount <= 1
                    ? Strings.clouddrive_desktop_errorbannerview_uploaderror
                    : Strings.clouddrive_desktop_errorbannerview_uploaderrorplural;
            }
        }

        [ExcludeFromCodeCoverage]
        public override ViewModelAssociatedWith ViewModelAssociatedWith
        {
            get { return ViewModelAssociatedWith.Backup; }
        }

        [ExcludeFromCodeCoverage]
        public override string ViewLinkText
        {
            get { return Strings.clouddrive_desktop_statuswindow_viewonweb; }
        }

        [ExcludeFromCodeCoverage]
        public override TransferItem GetTransferItem(ITransferRecord transferRecord)
        {
            if (transferRecord == null) throw new ArgumentNullException(nameof(transferRecord));
            
            return new UploadItem(transferRecord);
        }

        protected override IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = null)
        {
            // Passes the optional status filter through and includes retriable errors, limited to
            // the ManualUpload schedule id.
            return _db.GetAll(
                transferStatus: filter,
                includeRetriableErrors: true,
                filterScheduleId: true,
                scheduleId: "ManualUpload");
        }
    }
}
