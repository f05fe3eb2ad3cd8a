/*
 * Collects up to ten uniquely named data points under a program and source label, stamped at
 * creation with Unix-epoch milliseconds, for JSON serialization. Timer and counter values are
 * turned into strings, and discrete strings are capped by UTF-8 byte length. Every add goes
 * through one locked path that enforces the count limit and name uniqueness. The DataPoints
 * property gives serializers a snapshot list taken under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Amazon.Client.Metrics;

namespace Amazon.Client.Metrics.Events
{
    public class MetricEntry
    {
        #region Private Data Members

        /// <summary>
        /// Datapoints that make up the MetricsEntry
        /// </summary>
        private readonly Dictionary<string, DataPoint> _dataPoints;

        /// <summary>
        /// A reference time starting at Unix Epoch
        /// </summary>
        private static readonly DateTimeOffset ReferenceDateTimeOffset = new DateTimeOffset(1970, 1, 1, 0, 0, 0,
            TimeSpan.Zero);

        /// <summary>
        /// Static, so one lock is shared by every MetricEntry instance; adds and snapshots on
        /// different entries wait on each other.
        /// </summary>
        private static readonly object LockObject = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Construct a MetricEntry with the specified program and source name
        /// </summary>
        public MetricEntry(string program, string source)
        {
            if (program == null) {
                throw new ArgumentNullException("program", "[NullGuard] program is null.");
            }

            if (source == null) {
                throw new ArgumentNullException("source", "[NullGuard] source is null.");
            }


            Timestamp = GetTimestamp();
            Program = program;
            Source = source;

            _dataPoints = new Dictionary<string, DataPoint>();
        }

        #endregion

        #region DataPoint Operations

        public void AddTimer(string timerName, double timerValue)
        {
            if (timerName == null) {
                throw new ArgumentNullException("timerName", "[NullGuard] timerName is null.");
            }

            // Convert.ToString uses the current culture, so 1.5 may be written as "1,5" on some
            // locales.
            AddDataPoint(new DataPoint(timerName, Convert.ToString(timerValue), DataPointType.Timer));
        }

        public void AddCounter(string counterName, double counterValue)
        {
            if (counterName == null) {
                throw new ArgumentNullException("counterName", "[NullGuard] counterName is null.");
            }

            AddDataPoint(new DataPoint(counterName, Convert.ToString(counterValue), DataPointType.Counter));
        }

        public void AddString(string name, string value)
        {
            if (name == null) {
                throw new ArgumentNullException("name", "[NullGuard] name is null.");
            }

            if (value == null) {
                throw new ArgumentNullException("value", "[NullGuard] value is null.");
            }

            // The limit counts UTF-8 bytes, not characters: 150 two-byte characters already reach
            // the 300 limit.
            if (Encoding.UTF8.GetByteCount(value) > Constants.MaxDiscreteValueStringSize) {
                throw new ArgumentException("Value of value exceeded max string size");
            }

            AddDataPoint(new DataPoint(name, value, DataPointType.Discrete));
        }

        private void AddDataPoint(DataPoint dataPoint)
        {
            lock (LockObject) {
                // Checked before adding, so the eleventh add throws and the entry keeps its first
                // ten points.
                if (_dataPoints.Count >= Constants.MaxDataPointsPerMetricEntry) {
                    throw new ArgumentOutOfRangeException("dataPoint",
                        "DataPoints per MetricEntry exceeded");
                }

                // Dictionary.Add throws ArgumentException on a repeated name, so a name can appear
                // only once per entry, whatever its type.
                _dataPoints.Add(dataPoint.Name, dataPoint);
            }
        }

        #endregion

        private long GetTimestamp()
        {
            // Value is the number of milliseconds that have elapsed since 
            // 1970-01-01T00:00:00Z, which is the Unix epoch.
            var timestamp = DateTimeOffset.UtcNow.Subtract(ReferenceDateTimeOffset);
            // The cast drops fractional milliseconds.
            return (long)timestamp.TotalMilliseconds;
        }

        #region Serializable Members

        /// <summary>
        /// Time in milliseconds since unix epoch
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; }

        /// <summary>
        /// Name of program detecting the metrics
        /// </summary>
        [JsonProperty("program")]
        public string Program { get; }

        /// <summary>
        /// Context of the program
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; }

        [JsonProperty("dataPoints")]
        public IReadOnlyList<DataPoint> DataPoints
        {
            get
            {
                lock (LockObject) {
                    // Copies the values so callers iterate a snapshot that later adds cannot
                    // change; order follows dictionary enumeration.
                    return _dataPoints.Values.ToList();
                }
            }
        }

        [JsonProperty("_type")]
        public string SerializationInfoType => "simpleMetricEntry";

        #endregion
    }
}
