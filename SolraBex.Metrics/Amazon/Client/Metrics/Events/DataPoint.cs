/*
 * Immutable value holding one named metric reading as a string, together with its kind and a
 * sample count fixed at the default of one. JSON attributes map each property to a lowercase key
 * and add a constant _type tag. Equality compares all four properties by value.
 */
using System;
using Amazon.Client.Metrics;
using Newtonsoft.Json;

namespace Amazon.Client.Metrics.Events
{
    /// <summary>
    /// Immutable struct for serializing a datapoint
    /// </summary>
    public struct DataPoint : IEquatable<DataPoint>
    {
        public DataPoint(string name, string value, DataPointType type)
        {
            if (name == null) {
                throw new ArgumentNullException("name", "[NullGuard] name is null.");
            }

            if (value == null) {
                throw new ArgumentNullException("value", "[NullGuard] value is null.");
            }

            Name = name;
            Value = value;
            Samples = Constants.DefaultSamples;
            Type = type;
        }

        /// <summary>
        /// Name of the datapoint
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; }

        /// <summary>
        /// Value of the related datapoint
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; }

        /// <summary>
        /// Number of samples
        /// </summary>
        [JsonProperty("samples")]
        public int Samples { get; }

        /// <summary>
        /// Type of the datapoint
        /// </summary>
        [JsonProperty("type")]
        public DataPointType Type { get; }

        /// <summary>
        /// Constant tag written next to the fields; entries use simpleMetricEntry and uploaded
        /// batches use simpleMetricBatch.
        /// </summary>
        [JsonProperty("_type")]
        public string SerializationInfoType => "simpleDataPoint";

        /// <summary>
        /// String comparison with == is ordinal on content, so names differing only in case are
        /// unequal.
        /// </summary>
        public bool Equals(DataPoint other)
        {
            if (Name != other.Name) {
                return false;
            }

            if (Value != other.Value) {
                return false;
            }

            if (Samples != other.Samples) {
                return false;
            }

            if (Type != other.Type) {
                return false;
            }

            return true;
        }
    }
}
