/*
 * Converts HTTP transport objects into AmazonHttpResponse results, and converts failed results
 * into exceptions. Small helpers set or read headers and read content as a string or JObject
 * without throwing. The TryReadAsAmazonResponseAsync overloads and ToShallowAmazonResponse dispose
 * the HttpResponseMessage they are given and pick up the x-amzn-RequestId header. They turn
 * missing content, unparsable JSON and thrown exceptions into error responses built by the
 * ToAmazonResponseException overloads, which use status 700 when no real status exists.
 * ReturnOrThrowExceptionOnFailure turns a failed response back into a thrown
 * AmazonHttpResponseException, and TryToGetResponseMessage rebuilds an HttpResponseMessage from an
 * HttpWebResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using NullGuard;

namespace System.Net.Http
{
    [NullGuard(ValidationFlags.All)]
    public static class HttpExtensions
    {
        /// <summary>
        /// Sets ContentLength only for seekable streams, because Length is only meaningful when
        /// CanSeek is true. Returns whether the header was set. Any exception from CanSeek or
        /// Length yields false and leaves the header as it was.
        /// </summary>
        public static bool TrySetContentLength([NotNull] this Headers.HttpContentHeaders headers, [NotNull] IO.Stream stream)
        {
            try
            {
                if (stream.CanSeek)
                {
                    headers.ContentLength = stream.Length;
                }

                return stream.CanSeek;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns all values of the header joined by a bare comma, so ["a", "b"] gives "a,b". When
        /// the header is absent, TryGetValues leaves values null and this returns null.
        /// </summary>
        [CanBeNull]
        public static string GetValue([NotNull] this Headers.HttpHeaders headers, string name)
        {
            headers.TryGetValues(name, out IEnumerable<string> values);
            return values == null ? null : string.Join(",", values);
        }

        /// <summary>
        /// Wraps any exception as an error response with ErrorType "exception". ErrorDetails holds
        /// the full ToString text, stack trace included.
        /// </summary>
        public static AmazonHttpResponse ToAmazonResponseException([NotNull] this Exception exc, string amznRequestId = null)
        {
            return new AmazonHttpResponse
            {
                StatusCode = (Net.HttpStatusCode) 700,
                Error = exc.Message,
                ErrorType = "exception",
                ErrorDetails = exc.ToString(),
                AmazonRequestId = amznRequestId
            };
        }

        /// <summary>
        /// Like the non-generic overload, but appends the raw body after a marker line so the
        /// payload that failed to deserialize is kept. When content is null, ErrorDetails is just
        /// exc.ToString().
        /// </summary>
        public static AmazonHttpResponse<TResult> ToAmazonResponseException<TResult>([NotNull] this Exception exc, string amznRequestId = null, string content = null) where TResult : class, new()
        {
            return new AmazonHttpResponse<TResult>
            {
                StatusCode = (Net.HttpStatusCode) 700,
                Error = exc.Message,
                ErrorType = "exception",
                ErrorDetails = exc + (content != null ? "\n--- content for exception ---\n" + content : ""),
                AmazonRequestId = amznRequestId
            };
        }

        /// <summary>
        /// A protocol error carries an HttpWebResponse, so URL, method and real status come from
        /// it. Failures with no response, such as a timeout, fall back to status 700. ErrorType is
        /// the WebExceptionStatus name, e.g. "Timeout".
        /// </summary>
        public static AmazonHttpResponse<TResult> ToAmazonResponseException<TResult>([NotNull] this Net.WebException exc, string amznRequestId = null) where TResult : class, new()
        {
            var response = exc.Response as Net.HttpWebResponse;
            return new AmazonHttpResponse<TResult>
            {
                RequestUrl = response?.ResponseUri?.ToString(),
                RequestMethod = response?.Method,
                StatusCode = response?.StatusCode ?? (Net.HttpStatusCode) 700,
                Error = exc.Message,
                ErrorType = exc.Status.ToString(),
                ErrorDetails = exc.ToString(),
                AmazonRequestId = amznRequestId
            };
        }

        /// <summary>
        /// Builds the message on a placeholder StringContent so content-only headers have a home
        /// while the response headers are copied. The stream content replaces the placeholder only
        /// after that. Returns false with response null on any failure.
        /// </summary>
        public static bool TryToGetResponseMessage([NotNull] this Net.HttpWebResponse webResponse, HttpRequestMessage request, [CanBeNull] out HttpResponseMessage response)
        {
            response = null;
            try
            {
                response = new HttpResponseMessage(webResponse.StatusCode) {Content = new StringContent("{}")};
                response.Content.Headers.ContentType = null;
                response.RequestMessage = request;

                var headers = webResponse.Headers;
                for (var i = 0; i < headers.Count; i++)
                {
                    var key = headers.GetKey(i);
                    // Content-Length is skipped in the copy and set below through the typed
                    // property, only when the length is known.
                    if (string.Compare(key, "Content-Length", StringComparison.OrdinalIgnoreCase) == 0) continue;

                    var value = headers.GetValues(i);
                    // HttpResponseHeaders rejects content header names such as Content-Type, so a
                    // false return routes the header to the content headers instead.
                    if (response.Headers.TryAddWithoutValidation(key, value)) continue;

                    response.Content.Headers.TryAddWithoutValidation(key, value);
                }

                // HttpWebResponse.ContentLength is -1 when the reply gives no length, so the
                // header is left unset in that case.
                if (webResponse.ContentLength >= 0)
                {
                    response.Content.Headers.ContentLength = webResponse.ContentLength;
                }

                response.Version = webResponse.ProtocolVersion;
                response.ReasonPhrase = webResponse.StatusDescription;
                // Keeps the placeholder so the headers gathered on it can be moved after Content
                // is replaced.
                var responseContent = response.Content;
                response.Content = new StreamContent(webResponse.GetResponseStream());

                // This copies the headers gathered on the placeholder, Content-Length included,
                // onto the stream content; the placeholder's own default Content-Type was cleared
                // above, so only the reply's Content-Type is carried.
                foreach (var header in responseContent.Headers)
                {
                    response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            catch (Exception exc)
            {
                // The response URI is logged so the failed reply can be identified.
                App.Logger.Error<Uri>(exc, "could not construct response for {0}", webResponse.ResponseUri);
                response = null;
            }
            // If any step threw, the partly filled response is dropped and this returns false,
            // with the error logged.
            return response != null;
        }

        [NotNull]
        public static AmazonHttpResponseException ToException([NotNull] this IBaseHttpResponse response, Exception innerException = null)
        {
            return new AmazonHttpResponseException(response, innerException);
        }

        /// <summary>
        /// Returns the same response on success so calls can be chained. Otherwise it throws an
        /// AmazonHttpResponseException built from the response.
        /// </summary>
        public static T ReturnOrThrowExceptionOnFailure<T>([NotNull] this T response) where T : IBaseHttpResponse
        {
            return response.IsSuccessStatusCode ? response : throw response.ToException();
        }

        /// <summary>
        /// Awaits the task without capturing the caller's context, then applies the same
        /// success-or-throw rule.
        /// </summary>
        [NotNull]
        public static async Task<T> ReturnOrThrowExceptionOnFailure<T>([NotNull] this Task<T> responseTask) where T : IBaseHttpResponse
        {
            var response = await responseTask.ConfigureAwait(false);
            return response.IsSuccessStatusCode ? response : throw response.ToException();
        }

        /// <summary>
        /// Builds a result from status, request URL, method, ETag and request id only; the body is
        /// never read. The using block disposes the response on every return path, so callers must
        /// not use it afterward. An exception while building becomes a status-700 error response.
        /// </summary>
        [NotNull]
        public static AmazonHttpResponse ToShallowAmazonResponse([NotNull] this HttpResponseMessage response)
        {
            string amznRequestId;
            using (response)
            {
                amznRequestId = response?.Headers.GetValue("x-amzn-RequestId");
                try
                {
                    return new AmazonHttpResponse()
                    {
                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                        StatusCode = response.StatusCode,
                        ETag = response.Headers?.ETag?.ToString(),
                        AmazonRequestId = amznRequestId
                    };
                }
                catch (Exception exc)
                {
                    App.Logger.Error(exc, "Failed to deserialize object.");
                    return ToAmazonResponseException(exc, amznRequestId);
                }
            }
        }

        /// <summary>
        /// Reads the body only for 400 Bad Request, storing its text in ErrorDetails. Other
        /// statuses, failures included, return metadata only; a 404 gives StatusCode 404 with no
        /// details. With no content, a success status is replaced by 701 and an error status is
        /// kept.
        /// </summary>
        [NotNull]
        public static async Task<AmazonHttpResponse> TryReadAsAmazonResponseAsync([NotNull] this HttpResponseMessage response)
        {
            using (response)
            {
                var amznRequestId = response?.Headers.GetValue("x-amzn-RequestId");
                if (response?.Content == null)
                {
                    return new AmazonHttpResponse
                    {
                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                        StatusCode = response.IsSuccessStatusCode ? (Net.HttpStatusCode)701 : response.StatusCode,
                        Error = "Server returned no content.", ErrorType = "unknown", ErrorDetails = null,
                        AmazonRequestId = amznRequestId
                    };
                }

                try
                {
                    var result = new AmazonHttpResponse()
                    {
                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                        StatusCode = response.StatusCode,
                        ETag = response.Headers?.ETag?.ToString(),
                        AmazonRequestId = amznRequestId
                    };
                    // Only a 400 reply has its body attached.
                    if (response.StatusCode != Net.HttpStatusCode.BadRequest)
                        return result;

                    result.ErrorDetails = await response.Content.TryReadAsStringAsync().ConfigureAwait(false);
                    return result;
                }
                catch (Exception exc)
                {
                    App.Logger.Error(exc, "Failed to deserialize object.");
                    return exc.ToAmazonResponseException(amznRequestId);
                }
            }
        }

        /// <summary>
        /// Reads the body as text, then parses it as a JSON object, then maps it to TResult. On a
        /// failed status it also fills Error and ErrorType from the data. With no content, a
        /// success status becomes 701.
        /// </summary>
        [NotNull]
        public static async Task<AmazonHttpResponse<TResult>> TryReadAsAmazonResponseAsync<TResult>([NotNull] this HttpResponseMessage response) where TResult : class, new()
        {
            using (response)
            {
                var amznRequestId = response?.Headers.GetValue("x-amzn-RequestId");
                if (response?.Content == null)
                {
                    return new AmazonHttpResponse<TResult>
                    {
                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                        StatusCode = response.IsSuccessStatusCode ? (Net.HttpStatusCode)701 : response.StatusCode,
                        Error = "Server returned no content.", ErrorType = "unknown", ErrorDetails = null,
                        AmazonRequestId = amznRequestId
                    };
                }

                // The raw text is kept so it can go into ErrorDetails on every error path below.
                var content = await response.Content.TryReadAsStringAsync().ConfigureAwait(false);
                var dictionary = await response.Content.TryReadAsJsonObjectAsync().ConfigureAwait(false);
                // Null here covers an empty body, a read failure and JSON that is not an object,
                // e.g. "[]". A success status then becomes 700, and the raw text is kept as
                // details.
                if (dictionary == null)
                {
                    return new AmazonHttpResponse<TResult>
                    {
                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                        StatusCode = response.IsSuccessStatusCode ? (Net.HttpStatusCode)700 : response.StatusCode,
                        Error = "Unknown error occured", ErrorType = "unknown", ErrorDetails = content,
                        AmazonRequestId = amznRequestId
                    };
                }

                try
                {
                    var data = dictionary.ToObject<TResult>();
                    var result = new AmazonHttpResponse<TResult>()
                    {
                        RequestUrl = response?.RequestMessage?.RequestUri?.ToString(),
                        RequestMethod = response?.RequestMessage?.Method?.ToString(),
                        StatusCode = response.StatusCode,
                        ETag = response.Headers?.ETag?.ToString(),
                        AmazonRequestId = amznRequestId,
                        Data = data
                    };
                    // The first matching type branch sets the error fields. When no code is
                    // present, the fallback classifies by status: 503 gives "server-side", 409
                    // gives "client-side", and a 3xx gives "unknown".
                    if (!response.IsSuccessStatusCode)
                    {
                        if (data is Amazon.CloudDrive.Services.CloudDrive.Model.IUploadConflictNode conflict)
                        {
                            result.Error = conflict.Message;
                            result.ErrorType = conflict.ErrorCode ?? (response.StatusCode >= Net.HttpStatusCode.InternalServerError ? "server-side" : response.StatusCode >= Net.HttpStatusCode.BadRequest ? "client-side" : "unknown");
                        }
                        else if (data is Amazon.CloudDrive.Services.CloudDrive.Model.Node)
                        {
                            result.Error = dictionary["message"]?.Value<string>();
                            result.ErrorType = dictionary["code"]?.Value<string>() ?? (response.StatusCode >= Net.HttpStatusCode.InternalServerError ? "server-side" : response.StatusCode >= Net.HttpStatusCode.BadRequest ? "client-side" : "unknown");
                        }
                        else if (data is Amazon.CloudDrive.Services.MultipartUpload.Model.MultipartUploadResponse)
                        {
                            result.Error = dictionary["message"]?.Value<string>();
                            result.ErrorType = dictionary["errorCode"]?.Value<string>();
                        }

                        // The raw body is stored for every failed status, whichever branch matched
                        // or none.
                        result.ErrorDetails = content;
                    }

                    return result;
                }
                catch (Exception exc)
                {
                    // A mapping failure keeps the raw body in the error details through the
                    // generic overload.
                    App.Logger.Error(exc, "Failed to deserialize object.");
                    return exc.ToAmazonResponseException<TResult>(amznRequestId, content);
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing, both for an empty body and for a parse failure.
        /// Because TryReadAsStringAsync yields "" on read errors, a failed read also ends here as
        /// null.
        /// </summary>
        [NotNull, ItemCanBeNull]
        public static async Task<JObject> TryReadAsJsonObjectAsync(this HttpContent content)
        {
            var json = await content.TryReadAsStringAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                return JObject.Parse(json);
            }
            catch (Newtonsoft.Json.JsonReaderException exc)
            {
                Serilog.Log.Fatal(exc.Message);
                return null;
            }
            catch (Exception exc)
            {
                Serilog.Log.Fatal(exc, "Failed to parse JSON.");
                return null;
            }
        }

        /// <summary>
        /// Never returns null: both null content and a failed read give "", so callers cannot tell
        /// an empty body from an error.
        /// </summary>
        [NotNull]
        public static async Task<string> TryReadAsStringAsync(this HttpContent content)
        {
            try
            {
                return content == null ? "" : await content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Serilog.Log.Fatal(exc, "Failed to read content as string.");
                return "";
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against both the upper-snake and Pascal-case spellings, plus
        /// "ForbiddenAccess". A null ErrorType matches no case and gives false.
        /// </summary>
        public static bool IsErrorTypeOverquota<T>([NotNull] this AmazonHttpResponse<T> amazonHttpResponse) where T : class
        {
            switch (amazonHttpResponse.ErrorType)
            {
                case "NO_ACTIVE_SUBSCRIPTION_FOUND":
                case "INSUFFICIENT_STORAGE":
                case "InsufficientStorage":
                case "NoActiveSubscriptionFound":
                case "ForbiddenAccess":
                    return true;
            }

            return false;
        }
    }
}
