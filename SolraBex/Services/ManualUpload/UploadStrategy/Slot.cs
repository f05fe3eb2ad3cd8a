using System;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    /// <summary>
    /// One upload lane: takes records of its content type or size class (or any record when it has neither).
    /// Disposing hands it back to the context that lent it.
    /// </summary>
    public class Slot : IDisposable
    {
        private ISlotContext _context;

        public Slot(ContentType? contentType = null, FileSizeFilter? fileSizeFilter = null)
        {
            ContentType = contentType;
            FileSizeFilter = fileSizeFilter;
        }

        public ContentType? ContentType { get; }

        public FileSizeFilter? FileSizeFilter { get; }

        public UploadRecord Record { get; private set; }

        internal void Lend(ISlotContext context, UploadRecord record)
        {
            Record = record;
            _context = context;
        }

        internal void Clear() => Record = null;

        public void Dispose() => Interlocked.Exchange(ref _context, null)?.ReleaseSlot(this);

        public override string ToString() =>
            $"{Record} [slot: {ContentType?.ToString() ?? FileSizeFilter?.ToString() ?? "any"}]";
    }
}
