/*
 * Turns a business metric, given either as named arguments or as a field dictionary, into an event
 * tagged with the current customer, then sends it through one shared path. That path writes the
 * event to App.Logger and publishes a FeedbackRequestEvent keyed on the metric. It stores the
 * fields in the metrics database only while App.WriteMetricsToDatabase is set. The customer comes
 * from the Mutable each time a metric is added, so a change to it applies to later metrics without
 * rebuilding the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Feedback;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.Services
{
    public class BusinessMetricService : IBusinessMetricService
    {
        private readonly ILogger _logger;
        private readonly IEventService _eventService;
        private readonly IMetricsDatabase _metricsDatabase;
        /// <summary>
        /// Read on every metric through TryInvoke rather than captured once, so the customer
        /// current at the time of each call is used.
        /// </summary>
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public BusinessMetricService(
            ILogger logger,
            IEventService eventService,
            IMetricsDatabase metricsDatabase,
            Mutable<ICustomerInfo> customerInfo)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
            }

            if (metricsDatabase == null)
            {
                throw new ArgumentNullException(nameof(metricsDatabase), "[NullGuard] metricsDatabase is null.");
            }

            if (customerInfo == null)
            {
                throw new ArgumentNullException(nameof(customerInfo), "[NullGuard] customerInfo is null.");
            }

            _logger = logger;
            _eventService = eventService;
            _metricsDatabase = metricsDatabase;
            _customerInfo = customerInfo;
        }

        /// <summary>
        /// With the defaults, a call with only an event name records a count of 1 at Information
        /// level, with null tag, page and status.
        /// </summary>
        public void AddBusinessMetric(BusinessMetrics eventName, long eventCount = 1, string eventTag = null, string pageName = null, LogEventLevel level = LogEventLevel.Information, string status = null)
        {
            var businessMetric = BusinessMetricEvent.Fire(ResolveCustomerInfo(), eventName, eventCount, eventTag, pageName, level, status);

            AddBusinessMetricCore(businessMetric);
        }

        public void AddBusinessMetric(IDictionary<BusinessMetricFields, object> fields, LogEventLevel level = LogEventLevel.Information)
        {
            if (fields == null)
            {
                throw new ArgumentNullException(nameof(fields), "[NullGuard] fields is null.");
            }

            var businessMetric = BusinessMetricEvent.Fire(ResolveCustomerInfo(), fields, level);

            AddBusinessMetricCore(businessMetric);
        }

        /// <summary>
        /// Logging and the feedback request always happen; the early return below skips only the
        /// database write.
        /// </summary>
        private void AddBusinessMetricCore(BusinessMetricEvent metric)
        {
            App.Logger.Write(metric);
            TriggerFeedbackRequest(metric);

            if (!App.WriteMetricsToDatabase)
            {
                return;
            }

            _metricsDatabase.AddBusinessMetric(metric.Fields);
        }

        private void TriggerFeedbackRequest(BusinessMetricEvent metric)
        {
            // TryGetValue leaves the value null when a key is absent, so a metric without a page
            // or tag still produces a key.
            object eventName;
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_NAME, out eventName);

            object pageName;
            metric.Fields.TryGetValue(BusinessMetricFields.PAGE_NAME, out pageName);

            object eventTag;
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_TAG, out eventTag);

            // For example, event name Upload, no page name and tag x join to "Upload__x", because
            // a null element past the first becomes an empty string.
            var page = string.Join("_", eventName, pageName, eventTag);

            _eventService.Publish(new FeedbackRequestEvent(page));
        }

        private ICustomerInfo ResolveCustomerInfo()
        {
            // When TryInvoke yields null, the metric is recorded against
            // CustomerInfo.UnknownCustomer instead of failing.
            return _customerInfo.TryInvoke() ?? CustomerInfo.UnknownCustomer;
        }
    }
}
