using System;

namespace Amazon.CloudDrive.Infrastructure.Mqtt
{
    /// <summary>
    /// A response from an Mqtt connect request.
    /// </summary>
    public class AmazonMqttConnectResponse : AmazonMqttResponse
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="AmazonMqttConnectResponse"/> class.
        /// </summary>
        /// <param name="returnCode">The status code returned from the request.</param>
        /// <param name="exc">An exception, if one occured.</param>
        public AmazonMqttConnectResponse(AmazonMqttReturnCode returnCode, Exception exc = null)
            : base(returnCode == AmazonMqttReturnCode.Accepted, exc)
        {
            ReturnCode = returnCode;
        }

        /// <summary>
        /// The status code returned from the request.
        /// </summary>
        public AmazonMqttReturnCode ReturnCode { get; }

        /// <summary>
        /// Only ServerUnavailable is retried; other rejections, such as bad credentials, fail at
        /// once since retrying would not change the answer.
        /// </summary>
        public override bool IsRetriable => ReturnCode == AmazonMqttReturnCode.ServerUnavailable;
    }
}
