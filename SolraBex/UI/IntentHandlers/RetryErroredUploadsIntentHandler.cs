/*
 * Retries the failed uploads of one manual upload schedule, named by the intent's ScheduleId, and
 * counts the retry click as a business metric.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class RetryErroredUploadsIntentHandler : IntentEventHandler<RetryErroredUploadsIntent>
    {
        private readonly IManualUploadService _service;

        public RetryErroredUploadsIntentHandler([AllowNull] IManualUploadService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override void Execute([AllowNull] RetryErroredUploadsIntent value)
        {   
            // A null or empty schedule id skips both the retry and the metric.
            if (string.IsNullOrEmpty(value.ScheduleId))
            {
                return;
            }
            
            _service.RetryErrored(value.ScheduleId);
            
            // The click is counted only after RetryErrored returns without throwing.
            App.AddBusinessMetric(BusinessMetrics.NumOfRetryFailedClick);
        }
    }
}
