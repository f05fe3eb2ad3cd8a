/*
 * Sends a log file, or a text string, as one POST to a logging endpoint, wrapping the text in a
 * short plain-text envelope header and tagging the request with device and content headers. The
 * FileInfo overload is the main path: it checks that the file exists and is non-empty, then checks
 * the network. It reads the file through the overridable GetContentStream, builds the request with
 * CreateDetUploadRequest and sends it on the shared HttpClient, deleting the file only after a
 * success status. The string-path overload only validates and forwards, and the text overload
 * skips the file steps. GetUri gives every request its own query key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using IAppInfo = Amazon.CloudDrive.IAppInfo;
using Amazon.CloudDrive.Diagnostics;
using JetBrains.Annotations;


namespace Amazon.Diagnostics.Spectator.Shared
{
    /// <summary>
    /// Upload to DET in a different library without deps on CDClient APIs.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class DetUploader : ILogUploader
    {
        /// <summary>The BaseAddress which overrides the one provided from the server</summary>
        public string BaseAddress => $"{_appSettings.DetLogsUrl}/DeviceEventProxy/DETLogServlet";

        public const char UnixNewLine = '\n';

        /// <summary>
        /// Values for the contentType constructor argument; the chosen one is sent as the
        /// X-Content-Type header on each request.
        /// </summary>
        public const string ContentTypeCrashReport        = "CrashReport";
        public const string ContentTypeKindleLogFormat10  = "KindleLogFormat-1.0";
        public const string ContentTypeBinaryFile         = "BinaryFile";
        public const string ContentTypeUserLogs           = "Logs";

        private readonly IAppInfo _appInfo;
        private readonly HttpClient _httpClient;
        private readonly INetworkDetector _detector;
        /// <summary>
        /// BaseAddress is rebuilt from these settings each time a request is created rather than
        /// cached.
        /// </summary>
        private readonly IAppSettings _appSettings;

        /// <summary>Content-Type header for this uploader's upload request.</summary>
        private readonly String _contentType;

        /// <summary>Upload-Tag header for this uploader's upload request.</summary>
        private readonly String _uploadTag;

        /// <summary>
        /// The collaborators are stored without null checks; when uploadTag is left at its default,
        /// X-Upload-Tag is still added, with an empty value.
        /// </summary>
        protected DetUploader(
            HttpClient httpClient,
            IAppInfo appInfo,
            INetworkDetector detector,
            IAppSettings appSettings,
            string contentType,
            string uploadTag = "")
        {
            _httpClient = httpClient;
            _appInfo = appInfo;
            _detector = detector;
            _appSettings = appSettings;
            _contentType = contentType;
            _uploadTag = uploadTag;
        }

        /// <summary>
        ///  Perform a DET upload to the DET endpoint.
        /// </summary>
        /// <param name="filePath">file to be uploaded.</param>
        /// <returns>
        /// Tuple of (                      
        ///      bool isUploadSuccessful,
        ///      HttpRequestMessage uploadedRequest,
        ///      HttpResponseMessage uploadResponse
        /// ).
        /// </returns>
        public async Task<(bool, HttpRequestMessage, HttpResponseMessage)> Upload([NotNull] string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Only the null check happens here; existence, emptiness and deletion are handled by
            // the FileInfo overload, which a subclass may override.
            return await Upload(new FileInfo(filePath)).ConfigureAwait(false);
        }

        /// <summary>
        ///  Perform a DET upload to the DET endpoint.
        /// </summary>
        /// <param name="fileInfo">file to be uploaded.</param>
        /// <returns>
        /// Tuple of (
        ///      bool isUploadSuccessful,
        ///      HttpRequestMessage uploadedRequest,
        ///      HttpResponseMessage uploadResponse
        /// ).
        /// </returns>
        public virtual async Task<(bool Success, HttpRequestMessage Request, HttpResponseMessage Response)> Upload([NotNull] FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            // A missing file is reported as a failure with no request, the same (false, null,
            // null) a caller gets when the network is down.
            if (!fileInfo.Exists)
            {
                return (false, null, null);
            }

            var filePath = fileInfo.FullName;

            // This check runs before the network check, so empty files are cleared even offline,
            // and the success result with null request and response tells the caller the file was
            // handled.
            if (fileInfo.Length == 0)
            {
                // Empty log files should be removed to avoid infinite loop.
                fileInfo.Delete();
                App.Logger.Information("deleting log file {filePath} because it was empty", filePath);
                return (true, null, null);
            }

            // Nothing is read, sent or deleted when the detector reports no network, so the file
            // stays for a later attempt.
            if (!_detector.IsAvailable)
            {
                return (false, null, null);
            }

            // CreateRequestAsync returns null only when reading the file throws an IOException,
            // which it has already logged.
            var request = await CreateRequestAsync(filePath).ConfigureAwait(false);
            if (request == null)
            {
                // File read failed. Request creation failed.
                return (false, null, null);
            }

            bool success = false;
            HttpResponseMessage response = null;

            // A transport exception is logged and swallowed, leaving success false and response
            // null; like a non-success status code, it keeps the file on disk.
            try
            {
                response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                success = response.IsSuccessStatusCode;
                if (success)
                {
                    // Deleting only after a success status means a failed upload leaves the file
                    // in place to be sent again.
                    fileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to upload {0} to DET.", filePath);
            }

            // The request is returned even when sending failed, so the caller can inspect what was
            // attempted.
            return (success, request, response);
        }

        private async Task<HttpRequestMessage> CreateRequestAsync(string filePath)
        {
            // Only the file name, without its directory, goes into the query key built by GetUri.
            var fileName = Path.GetFileName(filePath);

            HttpRequestMessage request;
            try
            {
                // The whole file is read into memory as UTF-8 without a byte order mark; both
                // streams can be disposed here because the body is later copied into a byte array.
                using (var contentStream = await GetContentStream(filePath).ConfigureAwait(false))
                using (var contentReader = new StreamReader(contentStream, Constants.UTF8NoBOM))
                {
                    var content = await contentReader.ReadToEndAsync().ConfigureAwait(false);
                    request = CreateDetUploadRequest(fileName, content);
                }
            }
            catch (IOException ex)
            {
                // Only IOException is caught; any other exception thrown while opening or reading
                // propagates out of Upload.
                request = null;
                App.Logger.Error(ex, "Failed to upload {0} to DET.", filePath);
            }

            return request;
        }

        /// <summary>
        /// This method gets the content stream of the file and is made virtual to allow for unit testing.
        /// </summary>
        protected virtual Task<Stream> GetContentStream(string filePath)
        {
            // The stream is opened synchronously and ownership passes to CreateRequestAsync, which
            // disposes it.
            return Task.FromResult<Stream>(File.OpenRead(filePath));
        }

        private HttpRequestMessage CreateDetUploadRequest(string fileName, string content)
        {
            // The length counts UTF-8 bytes, not characters: "héllo" has 5 characters but 6 bytes,
            // so the header says Content-Length: 6.
            var contentLength = Constants.UTF8NoBOM.GetByteCount(content);
            // Header lines end with '\n' and the empty line ends the envelope; the body follows
            // directly after it.
            var contentHeader = "MFBS/1.0 1\n"
                            + "Content-Name: Content\n"
                            + "Content-Encoding: text\n"
                            + $"Content-Length: {contentLength}\n\n";

            var message = contentHeader + content;

            // GetUri is called per request, so two uploads with the same file name still get
            // different keys.
            var request = new HttpRequestMessage(HttpMethod.Post, GetUri(fileName, BaseAddress));

            request.Headers.Add("User-Agent", _appInfo.HttpUserAgentName);
            // Envelope and body are encoded together with the same encoding used to count the
            // length, keeping the declared Content-Length equal to the byte count of the body
            // part.
            request.Content = new ByteArrayContent(Constants.UTF8NoBOM.GetBytes(message));
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");

            request.Headers.Add("X-DSN", _appInfo.DeviceSerialId);
            request.Headers.Add("X-DeviceType", _appInfo.DeviceTypeId);
            request.Headers.Add("X-DeviceFirmwareVersion", _appInfo.Version);

            request.Headers.Add("X-Content-Type", _contentType);
            request.Headers.Add("X-Upload-Tag", _uploadTag);
            return request;
        }

        /// <summary>
        /// Perform a DET text upload to the DET endpoint.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="contentToUpload"></param>
        public async Task<(HttpRequestMessage, HttpResponseMessage)> Upload(
            [NotNull] string fileName,
            [NotNull] string contentToUpload)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (contentToUpload == null)
            {
                throw new ArgumentNullException(nameof(contentToUpload));
            }

            // Unlike the file overloads this returns no success flag, so callers judge the outcome
            // from a null response or its status code; (null, null) means the network was
            // unavailable.
            if (!_detector.IsAvailable)
            {
                return (null, null);
            }

            var detUploadRequest = CreateDetUploadRequest(fileName, contentToUpload);
            if (detUploadRequest == null)
            {
                return (null, null);
            }

            HttpResponseMessage uploadResponse = null;
            // A send exception is logged and swallowed, returning the request with a null
            // response; non-success responses are returned as they are.
            try
            {
                uploadResponse = await _httpClient.SendAsync(detUploadRequest).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to upload {0} to DET.", fileName);
            }

            return (detUploadRequest, uploadResponse);
        }

        public static Uri GetUri([NotNull] string name,  [NotNull] string baseAddress)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (baseAddress == null)
            {
                throw new ArgumentNullException(nameof(baseAddress));
            }

            // UriBuilder keeps any query already present in baseAddress.
            var uriBuilder = new UriBuilder(baseAddress);

            // Duplicated DET file names can lead to incorrect behavior,
            // so the name is prefixed with 8 random characters taken from a Guid.
            var query = $@"key={Guid.NewGuid().ToString("n").Substring(0, 8)}{name}";
            if (!string.IsNullOrWhiteSpace(uriBuilder.Query))
            {
                // Query comes back with its leading '?', which is dropped before the new parameter
                // is joined with '&'; for example "?a=1" becomes "a=1&key=…".
                uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + query;
            }
            else
            {
                uriBuilder.Query = query;
            }

            return uriBuilder.Uri ?? throw new InvalidOperationException();
        }
    }
}
