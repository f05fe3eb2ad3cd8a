using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure.Url
{
    /// <summary>
    /// Represents a request sent via URL to the application.
    /// </summary>
    public class PhotosRequest
    {
        private const string AppScheme = "amazonphotos";

        private PhotosRequest(string handlerName, string eventName)
        {
            HandlerName = handlerName;
            EventName = eventName;
        }

        /// <summary>
        /// The name of the component that should handle this request.
        /// </summary>
        public string HandlerName { get; }

        /// <summary>
        /// The name of the event.
        /// </summary>
        public string EventName { get; }

        /// <summary>
        /// Converts a URL in <see cref="PhotosRequest"/>.
        /// </summary>
        /// <param name="url">Url to convert.</param>
        /// <returns>The <see cref="PhotosRequest"/>.</returns>
        [CanBeNull]
        public static PhotosRequest FromURL([CanBeNull] string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // The Uri constructor throws UriFormatException on a malformed or relative URL rather
            // than returning null, so callers see an exception there.
            Uri uri = new Uri(url.ToLower());
            if (!uri.Scheme.Equals(AppScheme, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (uri.Segments.Length != 2)
            {
                return null;
            }

            // The event is the raw segment, so a trailing slash ("/quit/") yields "quit/" and will
            // not match a handler's event name.
            return new PhotosRequest(uri.Host, uri.Segments[1]);
        }
    }
}
