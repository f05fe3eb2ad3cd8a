// Stand-in for the M2Mqtt MQTT client library's exception and trace hook (the library is not served by the package registry).
using System;

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException()
        {
        }

        public MqttCommunicationException(Exception innerException)
            : base(innerException?.Message ?? "MQTT communication failed.", innerException)
        {
        }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Utility
{
    public delegate void WriteTrace(string format, params object[] args);

    public static class Trace
    {
        public static WriteTrace TraceListener;

        internal static void WriteLine(string format, params object[] args)
        {
            TraceListener?.Invoke(format, args);
        }
    }
}
