// Stand-in for the System.Diagnostics.PerformanceCounter package: the served package throws
// PlatformNotSupportedException on this OS. Only what the app calls: the "Process" category read for
// one process, named by its id (the instance name Mono's implementation uses on macOS), from
// System.Diagnostics.Process. "% Processor Time" is a rate between two NextValue calls, 0 on the first.
namespace System.Diagnostics
{
    public sealed class PerformanceCounter
    {
        private static readonly string[] Counters = { "% Processor Time", "Handle Count", "Thread Count", "Private Bytes", "Virtual Bytes", "Working Set" };
        private readonly string _counterName;
        private readonly string _instanceName;
        private TimeSpan? _lastCpu;
        private DateTime _lastTime;

        public PerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            if (!string.Equals(categoryName, "Process", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Category does not exist.");
            }
            _counterName = Array.Find(Counters, c => string.Equals(c, counterName, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"Counter '{counterName}' does not exist in the specified Category.");
            _instanceName = instanceName;
        }

        public float NextValue()
        {
            using (var process = Open())
            {
                switch (_counterName)
                {
                    case "Handle Count": return process.HandleCount;
                    case "Thread Count": return process.Threads.Count;
                    case "Private Bytes": return process.PrivateMemorySize64;
                    case "Virtual Bytes": return process.VirtualMemorySize64;
                    case "Working Set": return process.WorkingSet64;
                }
                var cpu = process.TotalProcessorTime;
                var now = DateTime.UtcNow;
                var elapsed = now - _lastTime;
                var value = _lastCpu == null || elapsed <= TimeSpan.Zero ? 0f : (float)(100 * (cpu - _lastCpu.Value).Ticks / (double)elapsed.Ticks);
                _lastCpu = cpu;
                _lastTime = now;
                return value;
            }
        }

        private Process Open()
        {
            try
            {
                return Process.GetProcessById(int.Parse(_instanceName));
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                throw new InvalidOperationException($"Instance '{_instanceName}' does not exist in the specified Category.");
            }
        }
    }
}
