/*
 * Kinds of data point, each tagged with an uppercase wire name for data-contract serializers.
 */
using System.Runtime.Serialization;

namespace Amazon.Client.Metrics.Events
{
    [DataContract]
    public enum DataPointType
    {
        [EnumMember(Value = "COUNTER")]
        Counter,

        [EnumMember(Value = "TIMER")]
        Timer,

        [EnumMember(Value = "DISCRETE")]
        Discrete
    }
}
