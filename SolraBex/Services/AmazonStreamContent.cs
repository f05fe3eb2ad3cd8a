using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services
{
    // There is an apparent memory leak in HttpClient when passing StreamContent while doing uploads to HttpClient
    // According to https://github.com/xamarin/Xamarin.iOS/issues/118#issuecomment-196527064, the reference to the
    // underlying stream is maintained through a weak reference which block the stream from being closed afterwards
    // This is a custom stream content class that avoids the weak reference issue by directly copying the content
    public class AmazonStreamContent : HttpContent
    {
        private readonly Stream _content;
        private readonly int _bufferSize;
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Remembered so the reported length covers only what lies after the stream's position at
        /// construction.
        /// </summary>
        private readonly long _startPosition;
        private bool _contentCopied;

        /// <summary>
        /// Takes ownership of content: disposing this object disposes the stream.
        /// </summary>
        public AmazonStreamContent(Stream content, int bufferSize, CancellationToken cancellationToken)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferSize));
            }

            _content = content;
            _bufferSize = bufferSize;
            // The position is recorded only for seekable streams. Otherwise the start stays 0 and
            // the length is never computed.
            if (content.CanSeek)
            {
                _startPosition = content.Position;
            }
            _cancellationToken = cancellationToken;
        }

        protected override Task<Stream> CreateContentReadStreamAsync()
        {
            // Returns the same stream instance, not a copy, so reads advance the stream used for
            // uploading.
            return Task.FromResult (_content);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _content.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Copies from the current position in bufferSize chunks and honours the token given at
            // construction, not a per-call one.
            await _content.CopyToAsync(stream, _bufferSize, _cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected override bool TryComputeLength(out long length)
        {
            if (!_content.CanSeek)
            {
                length = 0;
                return false;
            }

            // For example, a 1000-byte stream at position 200 when wrapped reports 800.
            length = _content.Length - _startPosition;
            return true;
        }
    }
}
