using System.Collections.Generic;
using System.Net.Http;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Diagnostic values that travel with a request in HttpRequestMessage.Properties (the calling
    /// method, the file being sent, ids for the logs), so message handlers and logs can name them.
    /// </summary>
    public class AmazonHttpRequestProperties : Dictionary<string, object>
    {
        private const string MethodNameKey = "MethodName";
        private const string FileNameKey = "FileName";

        public AmazonHttpRequestProperties()
        {
        }

        public AmazonHttpRequestProperties(IDictionary<string, object> requestProperties)
            : base(requestProperties ?? new Dictionary<string, object>())
        {
        }

        public string MethodName
        {
            get => TryGetValue(MethodNameKey, out var v) ? v as string : null;
            set => this[MethodNameKey] = value;
        }

        public string FileName
        {
            get => TryGetValue(FileNameKey, out var v) ? v as string : null;
            set => this[FileNameKey] = value;
        }

        public static AmazonHttpRequestProperties FromRequest(HttpRequestMessage request) =>
            new AmazonHttpRequestProperties(request?.Properties);

        /// <summary>
        /// Copies these values, then the extra ones (which win), onto the request.
        /// </summary>
        public void AddProperties([NullGuard.AllowNull] IDictionary<string, object> extra, HttpRequestMessage request)
        {
            foreach (var pair in this)
            {
                request.Properties[pair.Key] = pair.Value;
            }

            if (extra == null)
            {
                return;
            }

            foreach (var pair in extra)
            {
                request.Properties[pair.Key] = pair.Value;
            }
        }
    }
}
