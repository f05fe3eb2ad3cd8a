using System;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    /// <summary>
    /// Class <see cref="AggregationBuilder"/> creates <see cref="Aggregation"/> objects.
    /// </summary>
    public sealed class AggregationBuilder
    {
        /// <summary>
        /// 1024 * 1024; 52428800 bytes becomes 50 MB.
        /// </summary>
        private const float BytesToMegaBytesDenominator = 1048576.0f;

        private readonly Func<IDiagnostics, float?> _valueFactory;

        private AggregationBuilder(Func<IDiagnostics, float?> valueFactory)
        {
            _valueFactory = valueFactory;
        }

        /// <summary>
        /// Create an instance from a given aggregation value function.
        /// </summary>
        /// <param name="valueFactory">The function to get the aggregation value.</param>
        /// <returns>An <see cref="AggregationBuilder"/> instance.</returns>
        public static AggregationBuilder OfValue(Func<IDiagnostics, float?> valueFactory)
        {
            if (valueFactory == null)
            {
                throw new ArgumentNullException("valueFactory", "[NullGuard] valueFactory is null.");
            }
            // Fluent entry point: pick a value source, then name the events with ForEvents.
            return new AggregationBuilder(valueFactory) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder::OfValue(System.Func`2<Amazon.CloudDrive.Services.Diagnostics.IDiagnostics,System.Nullable`1<System.Single>>)' is null.");
        }

        /// <summary>
        /// Create an instance from a given function that gets number of bytes. The value will be converted to megabytes.
        /// </summary>
        /// <param name="byteCountFactory">The function to get byte count.</param>
        /// <returns>An <see cref="AggregationBuilder"/> instance.</returns>
        public static AggregationBuilder OfMBValue(Func<IDiagnostics, float?> byteCountFactory)
        {
            if (byteCountFactory == null)
            {
                throw new ArgumentNullException("byteCountFactory", "[NullGuard] byteCountFactory is null.");
            }
            // A null byte count stays null after division, so a missing counter is still skipped
            // and not turned into 0 MB.
            return OfValue(d => byteCountFactory(d) / BytesToMegaBytesDenominator) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder::OfMBValue(System.Func`2<Amazon.CloudDrive.Services.Diagnostics.IDiagnostics,System.Nullable`1<System.Single>>)' is null.");
        }

        /// <summary>
        /// Create an instance from the given event names.
        /// </summary>
        /// <param name="averageEventName">The event name that should be reported as the average value.</param>
        /// <param name="maxEventName">The event name that should be reported as the max value.</param>
        /// <returns>An <see cref="Aggregation"/> instance.</returns>
        public Aggregation ForEvents(HealthMetrics.Performance averageEventName, HealthMetrics.Performance maxEventName)
        {
            return new Aggregation(_valueFactory, averageEventName, maxEventName) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Diagnostics.Aggregation Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder::ForEvents(Amazon.CloudDrive.HealthMetrics/Performance,Amazon.CloudDrive.HealthMetrics/Performance)' is null.");
        }
    }
}
