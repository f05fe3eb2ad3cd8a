/*
 * Handles the retry-errored-downloads intent by asking the manual download service to retry
 * errored downloads. The intent's contents are never read, so a null intent behaves the same as
 * any other.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class RetryErroredDownloadsIntentHandler : IntentEventHandler<RetryErroredDownloadsIntent>
    {
        private readonly IManualDownloadService _service;

        public RetryErroredDownloadsIntentHandler([AllowNull] IManualDownloadService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override void Execute([AllowNull] RetryErroredDownloadsIntent value)
        {
            _service.RetryErrored();
        }
    }
}
