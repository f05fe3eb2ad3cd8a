namespace Amazon.CloudDrive.Services {
    using System.Net;
    using JetBrains.Annotations;

    /// <summary>
    /// Subset of the HttpResponseMessage that allows the service to be non-specific to a type
    /// </summary>
    public interface IBaseHttpResponse {
        /// <summary>
        /// Gets the request method.
        /// </summary>
        [CanBeNull]
        string RequestMethod { get; set; }

        /// <summary>
        /// Gets the request url.
        /// </summary>
        [CanBeNull]
        string RequestUrl { get; set; }

        /// <summary>
        /// Gets the error.
        /// </summary>
        [CanBeNull]
        string Error { get; set; }

        /// <summary>
        /// Gets the error details.
        /// </summary>
        [CanBeNull]
        string ErrorDetails { get; set; }

        /// <summary>
        /// Gets the error type.
        /// </summary>
        [CanBeNull]
        string ErrorType { get; set; }

        /// <summary>
        /// Gets a value indicating whether [success status code].
        /// </summary>
        bool IsSuccessStatusCode { get; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets the service request identifier.
        /// </summary>
        [CanBeNull]
        string AmazonRequestId { get; set; }

        /// <summary>
        /// Gets the e tag.
        /// </summary>
        [CanBeNull]
        string ETag { get; set; }
    }
}
