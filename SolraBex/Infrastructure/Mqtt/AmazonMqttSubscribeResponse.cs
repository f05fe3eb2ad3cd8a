using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Infrastructure.Mqtt
{
    /// <summary>
    /// Wrapper around responses that come from Amazon's MQTT service for subscribe responses.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AmazonMqttSubscribeResponse : AmazonMqttResponse
    {
        /// <summary>
        /// Constructs a new instance of <see cref="AmazonMqttSubscribeResponse"/> class.
        /// </summary>
        /// <param name="success">Whether or not the request succeeded.</param>
        /// <param name="exc">The exception, if any, that was thrown during the request.</param>
        public AmazonMqttSubscribeResponse(bool success, Exception exc = null)
            : base(success, exc)
        {       
        }
    }
}
