/*
 * Wraps a stream and limits its average read and write rate by sleeping the calling thread after a
 * transfer. It counts the bytes moved since a window start. When the average since then exceeds
 * the current limit, it sleeps until the count would be on target, capped by the maximum sleep.
 * Both limits come from delegates read on each transfer, so they can change while the stream is
 * open. A limit of zero or less disables throttling. The window restarts only after a sleep, and
 * only once it is over a second old.
 */
using System;
using System.IO;
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
    public class ThrottledStream : DelegatingStream
    {
        public const int DoNotThrottle = 0;

        protected static long CurrentMilliseconds
        {
            // The clock comes from TickCountHelper's replaceable delegate.
            get { return TickCountHelper.TickCount(); }
        }

        private readonly Func<int> _maxSleepTimeInMilliseconds;
        private readonly Func<long> _maxBytesPerSecond;
        private long _byteCount;
        private long _start;

        public long MaxBytesPerSecond
        {
            get
            {
                // Negative limits are clamped to zero, which Throttle treats as DoNotThrottle.
                return Math.Max(0, _maxBytesPerSecond());
            }
        }

        public int MaxSleepTimeInMilliseconds
        {
            get
            {
                return Math.Max(0, _maxSleepTimeInMilliseconds());
            }
        }

        public ThrottledStream(Stream innerStream, Func<long> maxBytesPerSecond, Func<int> maxSleepTimeInMilliseconds, bool disposeStream = false)
            : base(innerStream, disposeStream)
        {
            if (innerStream == null) throw new ArgumentNullException(nameof(innerStream));
            if (maxBytesPerSecond == null) throw new ArgumentNullException(nameof(maxBytesPerSecond));
            if (maxSleepTimeInMilliseconds == null) throw new ArgumentNullException(nameof(maxSleepTimeInMilliseconds));

            _maxBytesPerSecond = maxBytesPerSecond;
            _maxSleepTimeInMilliseconds = maxSleepTimeInMilliseconds;
            _start = CurrentMilliseconds;
            _byteCount = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));

            var readBytes = base.Read(buffer, offset, count);
            // Only the bytes actually read are charged, so a zero-byte read at end of stream adds
            // nothing.
            Throttle(readBytes);

            return readBytes;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));

            base.Write(buffer, offset, count);
            // The full requested count is charged once the inner write returns.
            Throttle(count);
        }

        protected void Throttle(int bufferSizeInBytes)
        {
            if (bufferSizeInBytes <= 0)
            {
                return;
            }

            var bytesPerSecondReal = MaxBytesPerSecond;
            if (bytesPerSecondReal == DoNotThrottle)
            {
                return;
            }

            _byteCount += bufferSizeInBytes;
            // Clamped to 1 ms so that a transfer right at the window start does not divide by
            // zero.
            var elapsedMs = Math.Max(CurrentMilliseconds - _start, 1);

            //Calculate bytes per second
            var bytesPerSecond = (_byteCount * 1000) / elapsedMs;
            //Need to sleep if over rate
            if (bytesPerSecond <= bytesPerSecondReal)
            {
                return;
            }

            // Worked example: a limit of 1000 B/s with 3000 bytes counted after 2000 ms gives 1500
            // B/s, which is over the limit. The target is then 3000 ms, so the thread sleeps 1000
            // ms, or less if the maximum sleep is smaller.
            var targetMs = (_byteCount * 1000) / bytesPerSecondReal;
            var throttleSleep = targetMs - elapsedMs;
            // Shortfalls of a millisecond or less are not slept.
            if (throttleSleep <= 1)
            {
                return;
            }

            try
            {
                // When the cap cuts a sleep short, the count keeps accumulating, so later
                // transfers sleep again.
                var sleepTime = TimeSpan.FromMilliseconds(Math.Min(throttleSleep, MaxSleepTimeInMilliseconds));
                ThreadSleepHelper.Sleep(sleepTime);
            }
            catch (ThreadAbortException e)
            {
                App.Logger.Debug(e, "Throttle Sleep");
            }

            // Counts from before the sleep stay in the average unless the window is already over a
            // second old.
            Reset();
        }

        protected void Reset()
        {
            var elapsedMs = CurrentMilliseconds - _start;
            if (elapsedMs <= 1000)
            {
                return;
            }

            _byteCount = 0;
            _start = CurrentMilliseconds;
        }
    }
}
