using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class Memory : Diagnostic, IMemory
    {
        private readonly PerformanceCounter _privateByteCounter;
        private readonly PerformanceCounter _virtualByteCounter;
        private readonly PerformanceCounter _workingSetByteCounter;

        /// <summary>
        /// Each missing counter is logged and counted once, here at construction, and later reads
        /// give null.
        /// </summary>
        public Memory()
        {
            _privateByteCounter = TryCreateCounter("Private Bytes");
            _virtualByteCounter = TryCreateCounter("Virtual Bytes");
            _workingSetByteCounter = TryCreateCounter("Working Set");
        }

        /// <summary>
        /// Gets the current number of bytes this process has allocated that cannot be shared with other processes.
        /// </summary>
        public float? PrivateBytes => _privateByteCounter?.NextValue();

        /// <summary>
        /// Gets the current size, in bytes, of the virtual address space the process is using.
        /// Use of virtual address space does not necessarily imply corresponding use of either disk or main memory pages.
        /// Virtual space is finite and by using too much, the process can limit its ability to load libraries.
        /// </summary>
        public float? VirtualBytes => _virtualByteCounter?.NextValue();

        /// <summary>
        /// Gets the amount of physical memory, in bytes, allocated for the associated process.
        /// </summary>
        public float? WorkingSetBytes => _workingSetByteCounter?.NextValue();
    }
}
