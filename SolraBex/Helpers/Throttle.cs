/*
 * Admits one caller per delay window. TryEnter takes a single permit under a lock and, on success,
 * schedules its return after the delegate's current delay. Calls made in between get false and do
 * not wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    public class Throttle
    {
        private readonly object _lock;
        private Func<TimeSpan> _delay;
        private bool _allow;

        public Throttle(Func<TimeSpan> delay)
        {
            if (delay == null) throw new ArgumentNullException(nameof(delay));

            _lock = new object();
            _allow = true;
            _delay = delay;
        }

        public bool TryEnter()
        {
            var success = Acquire();
            if (success)
            {
                // The delay is read each time a permit is taken. For example, with 500 ms, one
                // TryEnter succeeds and the others fail until the continuation releases the
                // permit, roughly 500 ms later.
                Task.Delay(_delay())
                    .ContinueWith((t) =>
                    {
                        Release();
                    });
            }

            return success;
        }

        private bool Acquire()
        {
            Monitor.Enter(_lock);
            try
            {
                var allow = _allow;

                // The flag is cleared unconditionally, so reading and taking the permit happen as
                // one step under the lock.
                _allow = false;

                return allow;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        private void Release()
        {
            Monitor.Enter(_lock);
            try
            {
                _allow = true;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }
    }
}
