/*
 * Exposes a window of an inner stream that starts at _offset and spans at most _length bytes, with
 * positions shifted so the window starts at 0. The constructor seeks the inner stream to the
 * offset. Read limits each request to the bytes left before the window ends. Seek converts the
 * target to an inner position and clamps it. The inner stream must support seeking.
 */
using System;
using System.IO;

namespace Amazon.CloudDrive.Helpers
{
    public class SegmentStream : DelegatingStream
    {
        private readonly long _offset;
        private readonly long _length;

        public SegmentStream(Stream innerStream, bool disposeStream, long offset, long length) :
            base(innerStream, disposeStream)
        {
            if (innerStream == null) {
                throw new ArgumentNullException(nameof(innerStream));
            }
            
            _offset = offset;
            _length = length;
            
            innerStream.Seek(offset, SeekOrigin.Begin);
        }

        public override long Length
        {
            // Length is the smaller of the declared length and the bytes the inner stream has past
            // the offset. With an offset of 100 and a length of 50, an inner stream of 120 bytes
            // gives min(50, 20) = 20, and one of 80 bytes gives 0.
            get { return Math.Min(_length, Math.Max(0, base.Length - _offset)); }
        }

        public override long Position
        {
            // The getter subtracts the offset: an inner position of 130 with an offset of 100
            // reads as 30. The setter adds the offset and does not clamp, unlike Seek.
            get { return base.Position - _offset; }
            set { base.Position = value + _offset; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null) {
                throw new ArgumentNullException(nameof(buffer));
            }
            
            // The limit is the window end minus the inner position. With an offset of 100, a
            // length of 50 and the inner stream at 130, 20 bytes remain, so a request for 64 bytes
            // reads at most 20.
            int maxBytesToRead = (int)((_offset + _length) - InnerStream.Position);
            return base.Read(buffer, offset, Math.Min(count, maxBytesToRead));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Each origin becomes an absolute inner position. Begin adds the offset, Current adds
            // the inner position, and End adds the window end. For example, End with -10, an
            // offset of 100 and a length of 50 gives 140, which Seek reports as 40.
            switch (origin)
            {
                case SeekOrigin.Begin:
                    {
                        offset += _offset;
                        break;
                    }
                case SeekOrigin.Current:
                    {
                        offset += base.Position;
                        break;
                    }
                case SeekOrigin.End:
                {
                        offset += (_offset + _length);
                        break;
                    }
            }

            // The target is clamped to the range from 0 to the window end, both measured in the
            // inner stream.
            offset = Math.Max(0, offset);
            offset = Math.Min(_offset + _length, offset);
            base.Seek(offset, SeekOrigin.Begin);

            // The returned value is the window-relative Position, not the inner position.
            return Position;
        }
    }
}
