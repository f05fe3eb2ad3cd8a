/*
 * MQTT connect results: values 0 to 5 match CONNACK return codes; None is -1.
 */
namespace Amazon.CloudDrive.Infrastructure.Mqtt {
    public enum AmazonMqttReturnCode {
        None = -1,
        Accepted = 0,
        BadProtocolVersion = 1,
        ClientIdRejected = 2,
        ServerUnavailable = 3,
        BadCredentials = 4,
        Unauthorized = 5
    }
}
