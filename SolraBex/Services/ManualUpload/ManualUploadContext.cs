using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    /// <summary>
    /// One upload pass: lends the strategy's slots, each filled with the next waiting record (already set to
    /// Processing), until the queue is empty or StopEnumerating is called.
    /// </summary>
    public class ManualUploadContext : IManualUploadContext, ISlotContext
    {
        private readonly IManualUploadDatabase _db;
        private readonly ILogger _logger;
        private readonly object _lock = new object();
        private readonly List<Slot> _slots;
        private readonly HashSet<Slot> _lent = new HashSet<Slot>();
        private bool _stopped;

        public ManualUploadContext([NotNull] IManualUploadDatabase db, [NotNull] IUploadStrategy strategy, [NotNull] ILogger logger)
        {
            _db = db;
            _logger = logger;
            _slots = strategy.GetSlots().ToList();
        }

        public bool TryMoveNext(int index, int runningCount, [CanBeNull] out Slot value, CancellationToken cancellationToken)
        {
            value = null;
            lock (_lock)
            {
                // Slots are taken in the strategy's order, so the first ones follow its mix best.
                var slot = _slots.FirstOrDefault(s => !_lent.Contains(s));
                if (_stopped || cancellationToken.IsCancellationRequested || slot == null)
                    return false;

                var record = NextRecord(slot.ContentType, slot.FileSizeFilter);
                // A slot with no record of its own kind takes any record rather than stand idle.
                if (record == null && (slot.ContentType != null || slot.FileSizeFilter != null))
                    record = NextRecord(null, null);
                if (record == null)
                    return false;

                _lent.Add(slot);
                slot.Lend(this, record);
                value = slot;
                return true;
            }
        }

        private UploadRecord NextRecord(ContentType? contentType, FileSizeFilter? fileSizeFilter)
        {
            // SetProcessing takes any unfinished row, and a start of the worker while this pass runs puts the rows it
            // uploads back to Waiting: a record a lent slot holds is passed over, as one SetProcessing refuses.
            foreach (var record in _db.GetAll(transferStatus: TransferStatus.Waiting | TransferStatus.Retrying, count: 5 + _lent.Count,
                         filterRetries: true, suspendedReason: UploadSuspendedReason.None, excludeSkipped: true,
                         contentType: contentType, fileSizeFilter: fileSizeFilter))
            {
                if (_lent.Any(s => record.Equals(s.Record)))
                    continue;
                if (_db.SetProcessing(record, DateTimeOffset.Now))
                    return record;
                _logger.Debug("Upload record {record} was taken by someone else", record);
            }
            return null;
        }

        public void ReleaseSlot(Slot slot)
        {
            lock (_lock)
            {
                slot.Clear();
                _lent.Remove(slot);
            }
        }

        public void StopEnumerating()
        {
            lock (_lock)
            {
                _stopped = true;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _stopped = true;
            }
        }
    }
}
