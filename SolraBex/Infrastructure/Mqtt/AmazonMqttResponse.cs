using System;

namespace Amazon.CloudDrive.Infrastructure.Mqtt
{
    /// <summary>
    /// Wrapper around responses that come from Amazon's MQTT service.
    /// </summary>
    public class AmazonMqttResponse
    {
        /// <summary>
        /// Constructs a new, empty instance of <see cref="AmazonMqttResponse"/> class.
        /// </summary>
        public AmazonMqttResponse()
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="AmazonMqttResponse"/> class.
        /// </summary>
        /// <param name="success">Whether or not the request succeeded.</param>
        /// <param name="exc">The exception, if any, that was thrown during the request.</param>
        public AmazonMqttResponse(bool success, Exception exc = null)
        {
            // Success and the exception are independent; a failed response may carry no exception.
            IsSuccess = success;
            Exception = exc;
        }

        /// <summary>
        /// Whether or not the response is retriable.
        /// </summary>
        public virtual bool IsRetriable => true;

        /// <summary>
        /// Whether or not the request succeeded.
        /// </summary>
        public bool IsSuccess { get; }
        
        /// <summary>
        /// The exception, if any, that was thrown during the request.
        /// </summary>
        public Exception Exception { get; }
    }
}
