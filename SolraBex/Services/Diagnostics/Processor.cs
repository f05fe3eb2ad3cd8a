using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class Processor : Diagnostic, IProcessor
    {
        private readonly PerformanceCounter _timePercentCounter;
        private readonly PerformanceCounter _handleCounter;
        private readonly PerformanceCounter _threadCounter;

        /// <summary>
        /// Initializes a new instance of the <see cref="Processor"/> class.
        /// </summary>
        public Processor()
        {
            // If a counter cannot be created, its property stays null for the life of the process.
            _timePercentCounter = TryCreateCounter("% Processor Time");
            _handleCounter = TryCreateCounter("Handle Count");
            _threadCounter = TryCreateCounter("Thread Count");
        }

        /// <summary>
        /// Gets the percentage of elapsed time that the process threads used the processor to execute instructions.
        /// </summary>
        public float? TimePercentage => _timePercentCounter?.NextValue() / Environment.ProcessorCount;

        /// <summary>
        /// Gets the total number of handles the process has opened. This number is the sum of the handles currently open by each thread in the process.
        /// </summary>
        public float? HandleCount => _handleCounter?.NextValue();

        /// <summary>
        /// Gets the number of threads currently active in this process.
        /// An instruction is the basic unit of execution in a processor, and a thread is the object that executes instructions.
        /// </summary>
        public float? ThreadCount => _threadCounter?.NextValue();
    }
}
