using System;
using System.IO;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Base of the stream wrappers: every member goes to InnerStream. Async calls are left to
    /// Stream, which runs them through Read and Write, so overrides of those see all traffic.
    /// </summary>
    public abstract class DelegatingStream : Stream
    {
        private readonly bool _disposeStream;

        protected DelegatingStream(Stream innerStream, bool disposeStream)
        {
            InnerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
            _disposeStream = disposeStream;
        }

        public Stream InnerStream { get; }

        /// <summary>
        /// The file path under the wrappers, or the inner stream's type name.
        /// </summary>
        public string Name => InnerStream is FileStream file ? file.Name
            : InnerStream is DelegatingStream inner ? inner.Name : InnerStream.GetType().Name;

        public override bool CanRead => InnerStream.CanRead;
        public override bool CanSeek => InnerStream.CanSeek;
        public override bool CanWrite => InnerStream.CanWrite;
        public override long Length => InnerStream.Length;

        public override long Position
        {
            get => InnerStream.Position;
            set => InnerStream.Position = value;
        }

        public override void Flush() => InnerStream.Flush();

        public override int Read(byte[] buffer, int offset, int count) => InnerStream.Read(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => InnerStream.Write(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => InnerStream.Seek(offset, origin);

        public override void SetLength(long value) => InnerStream.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing && _disposeStream)
            {
                InnerStream.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
