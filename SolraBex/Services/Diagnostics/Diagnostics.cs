namespace Amazon.CloudDrive.Services.Diagnostics
{
    /// <summary>
    /// A <see cref="IDiagnostics"/> implementation that provides a container for all diagnostics data available.
    /// </summary>
    public sealed class Diagnostics : IDiagnostics
    {
        /// <summary>
        /// Static, so every Diagnostics instance shares one set of performance counters, built on
        /// first use of the type.
        /// </summary>
        private static readonly IProcessor _processor = new Processor();
        private static readonly IMemory _memory = new Memory();

        /// <summary>
        /// Gets the processor usage aggregator.
        /// </summary>
        public IProcessor Processor => _processor;

        /// <summary>
        /// Gets the memory usage aggregator.
        /// </summary>
        public IMemory Memory => _memory;

        /// <summary>
        /// Initializes a new instance of the <see cref="Diagnostics"/> class.
        /// </summary>
        public Diagnostics()
        {
        }
    }
}
