using System.Net;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Outcome of one service call: where it went, the status, and the error fields the service
    /// (or the client, with the local 7xx codes) reported.
    /// </summary>
    public class AmazonHttpResponse : IBaseHttpResponse
    {
        public string RequestMethod { get; set; }

        public string RequestUrl { get; set; }

        public string Error { get; set; }

        public string ErrorDetails { get; set; }

        public string ErrorType { get; set; }

        [JsonIgnore]
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;

        public HttpStatusCode StatusCode { get; set; }

        public string AmazonRequestId { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// Body text of an upload reply, kept for diagnostics; empty when it was not kept.
        /// </summary>
        public string RawBody { get; set; } = string.Empty;

        public override string ToString() =>
            $"{RequestMethod} {RequestUrl} -> {(int)StatusCode} {ErrorType} {Error} (request id {AmazonRequestId})";
    }

    /// <summary>
    /// Service call outcome carrying the parsed body.
    /// </summary>
    public class AmazonHttpResponse<T> : AmazonHttpResponse where T : class
    {
        public T Data { get; set; }

        /// <summary>
        /// The parsed body (null when there is none), e.g. (Node)await service.GetNode(id).
        /// </summary>
        public static explicit operator T(AmazonHttpResponse<T> response) => response?.Data;
    }
}
