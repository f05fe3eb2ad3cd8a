/*
 * Hands out waiting or retrying download records one at a time, fetching up to 250 from the
 * database into a local queue whenever the queue runs empty. Every read of Current marks the
 * current record as processing with the present time, so reading it twice writes twice. The
 * sequence ends only when a refill returns no records. Reset and Dispose empty the queue and clear
 * the current record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NullGuard;

namespace Amazon.CloudDrive.Database.ManualDownload
{
    public class ManualDownloadDatabaseEnumerator : IEnumerator<DownloadRecord>
    {
        /// <summary>
        /// Batch size passed to GetAll on each refill.
        /// </summary>
        private const int Count = 250;
        private readonly IManualDownloadDatabase _db;
        private readonly Queue<DownloadRecord> _queue;
        private readonly object _currentLock;
        private DownloadRecord _current;

        public ManualDownloadDatabaseEnumerator([AllowNull] IManualDownloadDatabase db)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db), $"[{nameof(NullGuard)}] {nameof(db)} is null.");
            }

            _currentLock = new object();
            _db = db;
            _queue = new Queue<DownloadRecord>();
            _current = null;
        }

        object IEnumerator.Current => Current;

        public DownloadRecord Current
        {
            [return: AllowNull]
            get
            {
                lock (_currentLock)
                {
                    if (_current != null)
                    {
                        _db.SetProcessing(_current, DateTimeOffset.Now);
                    }
                    return _current;
                }
            }
        }

        public void Dispose()
        {
            Reset();
        }

        public bool MoveNext()
        {
            if (_queue.Count == 0)
            {
                // One query here serves up to 250 later MoveNext calls.
                var all = _db.GetAll(default(DateTimeOffset), TransferStatus.Waiting | TransferStatus.Retrying, Count, false, false);
                foreach (var record in all)
                {
                    _queue.Enqueue(record);
                }
            }

            lock (_currentLock)
            {
                // Cleared before dequeuing, so an empty queue leaves Current null and MoveNext
                // returns false.
                _current = null;
                if (_queue.Count > 0)
                {
                    _current = _queue.Dequeue();
                }
                return _current != null;
            }
        }

        public void Reset()
        {
            _queue.Clear();

            lock (_currentLock)
            {
                _current = null;
            }
        }
    }
}
