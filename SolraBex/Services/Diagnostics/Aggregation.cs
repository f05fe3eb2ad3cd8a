using System;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    /// <summary>
    /// Class <see cref="Aggregation"/> gather aggregated usage data about a specified value factory.
    /// </summary>
    public sealed class Aggregation
    {
        /// <summary>
        /// Returns null when the value cannot be read; null, negative or throwing results are never
        /// recorded.
        /// </summary>
        private readonly Func<IDiagnostics, float?> _valueFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="Aggregation"/> class with the given value factory.
        /// </summary>
        /// <param name="valueFactory">The factory method which obtains data from a <see cref="IDiagnostics"/> object.</param>
        /// <param name="averageEventName">The event name that should be reported as the average value.</param>
        /// <param name="maxEventName">The event name that should be reported as the max value.</param>
        public Aggregation(Func<IDiagnostics, float?> valueFactory, HealthMetrics.Performance averageEventName, HealthMetrics.Performance maxEventName)
        {
            if (valueFactory == null)
            {
                throw new ArgumentNullException("valueFactory", "[NullGuard] valueFactory is null.");
            }
            _valueFactory = valueFactory;
            AverageEventName = averageEventName;
            MaxEventName = maxEventName;
        }

        /// <summary>
        /// Gets the count of recorded items.
        /// </summary>
        public float Count { get; private set; }
        
        /// <summary>
        /// Gets the maximum aggregated value.
        /// </summary>
        public float Max { get; private set; }
        
        /// <summary>
        /// Gets the average aggregated value.
        /// </summary>
        public float Average { get; private set; }
        
        /// <summary>
        /// Gets the event name for the average of the samples.
        /// </summary>
        public HealthMetrics.Performance AverageEventName { get; }
        
        /// <summary>
        /// Gets the event name for the max of the samples.
        /// </summary>
        public HealthMetrics.Performance MaxEventName { get; }
        
        /// <summary>
        /// Running total, kept so Average can be recomputed after each sample without storing the
        /// samples.
        /// </summary>
        public float Sum { get; private set; }

        /// <summary>
        /// Returns a value indicating whether or not this instance can record the data given diagnostics data.
        /// </summary>
        /// <param name="diagnostics">The <see cref="IDiagnostics"/> object to sample.</param>
        /// <returns><c>True</c> if data can be recorded, otherwise <c>false</c>.</returns>
        public bool CanRecord(IDiagnostics diagnostics)
        {
            if (diagnostics == null)
            {
                throw new ArgumentNullException("diagnostics", "[NullGuard] diagnostics is null.");
            }
            // Run once at setup so a metric the platform cannot supply is left out, not recorded
            // as a run of failures.
            return TryGetValue(diagnostics, out _);
        }

        /// <summary>
        /// Records the data of the given diagnostics values.
        /// </summary>
        /// <param name="diagnostics">The <see cref="IDiagnostics"/> object to sample.</param>
        public void Record(IDiagnostics diagnostics)
        {
            if (diagnostics == null)
            {
                throw new ArgumentNullException("diagnostics", "[NullGuard] diagnostics is null.");
            }
            if (TryGetValue(diagnostics, out var metric))
            {
                Count++;
                // Max begins at 0, which is fine only because negative samples are rejected.
                Max = Math.Max(Max, metric);
                // Average is taken from the old Sum before Sum is updated; with samples 2 and 4,
                // the second call gives (2+4)/2 = 3.
                Average = (Sum + metric) / Count;
                Sum += metric;
            }
        }

        /// <summary>
        /// Reset the values collected in this instance.
        /// </summary>
        public void Reset()
        {
            // Clears the state so the next reporting window starts fresh.
            Average = Sum = Max = Count = 0;
        }

        private bool TryGetValue(IDiagnostics diagnostics, out float value)
        {
            try
            {
                var metric = _valueFactory(diagnostics);
                if (metric != null)
                {
                    value = (float)metric;
                    // Negative readings count as failures; value keeps the sample but false stops
                    // it from being recorded.
                    return value >= 0;
                }
            }
            catch (Exception)
            {
            }
            value = 0;
            return false;
        }
    }
}
